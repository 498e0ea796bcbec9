/*
 * Resolves where grid enemies move each turn so that no two enemies end on the same cell, an
 * obstacle or the player. Enemies report through StartCheckingOverlaping, and a coroutine waits
 * until every active enemy has reported. CheckEnemies then moves clashing targets to free
 * neighbouring cells, and MoveAll moves the enemies and the player together. Enemies flagged
 * WaitForHit move in a later step: MoveEnemyHit runs 0.4 s after MoveAll unless ResetWaitForHit
 * moves them earlier. All enemy and object lists come from InteractionsManager, and positions are
 * compared with UtilsFunctions.V3Equal.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Keen.Enemy;
using Keen.Map;
using Keen.Utils;

public class EnemiesManager : MonoBehaviour
{
    public float BlinkFrequency;
    public Color ColorTint;

    private GameManager GM;
    private InteractionsManager IM;

    /// <summary>
    /// Enemies that have reported for the current turn. The coroutine resolves the turn once this
    /// holds as many entries as there are active enemies, then empties it for the next turn.
    /// </summary>
    private List<EnemyBehaviour> listCheckEnemies = new List<EnemyBehaviour>();

    private List<EnemyBehaviour> enemiesAlternativePath = new List<EnemyBehaviour>();

    public static EnemiesManager instance = null;

    /// <summary>
    /// Keeps the first instance as the shared one and destroys later copies. GM and IM are read
    /// only once here, so GameManager and InteractionsManager must have set their instances before
    /// this runs.
    /// </summary>
    void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        GM = GameManager.instance;
        IM = InteractionsManager.instance;
    }

    /// <summary>
    /// Inactive enemies are ignored. The first enemy to report in a turn starts the check
    /// coroutine, and later ones only join the list that the coroutine is waiting on.
    /// </summary>
    public void StartCheckingOverlaping(EnemyBehaviour enemy, bool moveEnemies = true)
    {
        if (!enemy.isActive)
        {
            return;
        }

        if (listCheckEnemies.Count == 0)
        {
            // StartCoroutine runs _DoCheck up to its first yield straight away, so this enemy is
            // already in the list when the call returns and later callers take the else branch.
            StartCoroutine(_DoCheck(enemy, moveEnemies));
        }
        else
        {
            listCheckEnemies.Add(enemy);
        }
    }

    public List<ObjectProperties> GetEnemies()
    {
        return IM.GetEnemies();
    }

    /// <summary>
    /// Runs once per turn. It polls every frame until all active enemies have reported, then
    /// resolves their targets, lets each enemy decide whether it will hit the player, and moves
    /// everything.
    /// </summary>
    IEnumerator _DoCheck(EnemyBehaviour enemy, bool moveEnemies = true)
    {
        listCheckEnemies.Add(enemy);

        // Example: with three active enemies, the coroutine yields frame by frame until the third
        // enemy has been added through StartCheckingOverlaping.
        while (listCheckEnemies.Count < IM.ActiveEnemies())
        {
            yield return 0;
        }

        if (listCheckEnemies.Count == 0)
        {
            yield break;
        }

        // Targets are settled before WillHitPlayer runs, so each enemy judges the hit from its
        // final nextPos.
        CheckEnemies();

        for (int i = 0; i < listCheckEnemies.Count; i++)
        {
            listCheckEnemies[i].WillHitPlayer();
        }

        // The lists are cleared before MoveAll so that reports for the next turn start a new
        // coroutine.
        listCheckEnemies.Clear();
        enemiesAlternativePath.Clear();

        MoveAll();
        yield return 0;
    }

    public void RearrangeAll()
    {
        for (int i = 0; i < IM.GetEnemies().Count; i++)
        {
            EnemyBehaviour enemyTemp = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();

            if (enemyTemp.isActive)
            {
                enemyTemp.layerOrganizer.RearrangeOrder();
            }
        }
    }

    /// <summary>
    /// Checks whether enemy's target cell is taken by another living, active enemy or by the
    /// player. An enemy that will take damage stays where it is, so its current position counts.
    /// Other enemies are judged by their own nextPos.
    /// </summary>
    public bool HasEnemy(EnemyBehaviour enemy)
    {
        for (int i = 0; i < IM.GetEnemies().Count; i++)
        {
            EnemyBehaviour enemyTemp = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();

            if (enemy.gameObject != enemyTemp.gameObject && !enemyTemp.WillDie)
            {
                if (enemyTemp.willTakeDamage)
                {
                    if (UtilsFunctions.V3Equal(enemyTemp.transform.position, enemy.nextPos) && enemyTemp.isActive)
                    {
                        return true;
                    }
                }
                else
                {
                    if (UtilsFunctions.V3Equal(enemyTemp.nextPos, enemy.nextPos) && enemyTemp.isActive)
                    {
                        return true;
                    }
                }
            }
        }

        if (UtilsFunctions.V3Equal(GM.GetPlayerPosition(), enemy.nextPos))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks every object tagged Enemy by its nextPos, whether or not it is active or dying, and
    /// also checks the player's position.
    /// </summary>
    public bool HasEnemy(Vector3 position)
    {
        for (int i = 0; i < IM.GetObjects().Count; i++)
        {
            if (IM.GetObjects()[i].element.tag == "Enemy")
            {
                if (UtilsFunctions.V3Equal(
                    IM.GetObjects()[i].element.GetComponent<EnemyBehaviour>().nextPos, position))
                {
                    return true;
                }
            }
        }

        if (UtilsFunctions.V3Equal(GM.GetPlayerPosition(), position))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// With no active enemies, nothing will report for the turn, so the turn is moved at once.
    /// Otherwise each enemy gets the player's position through Move.
    /// </summary>
    public void MoveEnemies(Vector3 playerPosition)
    {
        if (IM.ActiveEnemies() == 0)
        {
            MoveAll();
        }
        else
        {
            for (int i = 0; i < IM.GetEnemies().Count; i++)
            {
                IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>().Move(playerPosition);
            }
        }
    }

    public void DestroyEnemy(GameObject enemy)
    {
        IM.DestroyEnemy(enemy);
    }

    /// <summary>
    /// Moves every active enemy to its resolved target after clearing its stun, then moves the
    /// player, then schedules the moves that were held back.
    /// </summary>
    public void MoveAll()
    {
        EnemyBehaviour enemyTemp;
        for (int i = 0; i < IM.GetEnemies().Count; i++)
        {
            enemyTemp = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();

            if (enemyTemp.isActive)
            {
                enemyTemp.DisableStun();
                enemyTemp.MoveTo();
            }
        }

        GM.GetPlayerScript().Move();

        MoveEnemyWaitingHit();
    }

    public void MoveEnemyWaitingHit()
    {
        Invoke("MoveEnemyHit", 0.4F);
    }

    /// <summary>
    /// Marks every enemy, active or not, so that its move waits for MoveEnemyHit or
    /// ResetWaitForHit.
    /// </summary>
    public void SignalForWait()
    {
        EnemyBehaviour enemyTemp;
        for (int i = 0; i < IM.GetEnemies().Count; i++)
        {
            enemyTemp = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();
            enemyTemp.WaitForHit = true;
        }
    }

    /// <summary>
    /// Returns without doing anything while any enemy that is not dying will still hit the player.
    /// Otherwise it cancels the delayed MoveEnemyHit and moves the waiting enemies right away.
    /// </summary>
    public void ResetWaitForHit()
    {
        EnemyBehaviour enemyTemp;
        for (int i = 0; i < IM.GetEnemies().Count; i++)
        {
            enemyTemp = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();

            if (enemyTemp.willHitPlayer && !enemyTemp.WillDie)
            {
                return;
            }
        }

        for (int i = 0; i < IM.GetEnemies().Count; i++)
        {
            enemyTemp = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();

            if (enemyTemp.WaitForHit)
            {
                // Runs only if at least one enemy is waiting, so the pending MoveEnemyHit stays
                // scheduled when none are.
                CancelInvoke("MoveEnemyHit");
                enemyTemp.WaitForHit = false;
                enemyTemp.MoveTo();
            }
        }
    }

    /// <summary>
    /// Called through Invoke by MoveEnemyWaitingHit. It moves only the enemies still flagged, so it
    /// does nothing for enemies that ResetWaitForHit already moved.
    /// </summary>
    void MoveEnemyHit()
    {
        EnemyBehaviour enemyTemp;
        for (int i = 0; i < IM.GetEnemies().Count; i++)
        {
            enemyTemp = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();

            if (enemyTemp.WaitForHit)
            {
                enemyTemp.WaitForHit = false;
                enemyTemp.MoveTo();
            }
        }
    }

    /// <summary>
    /// When another enemy is heading into the cell currentEnemy occupies, currentEnemy is made to
    /// stay put. The other enemy is sent to a free neighbour cell and then re-evaluates whether it
    /// will hit the player.
    /// </summary>
    public void RepositionEnemy(EnemyBehaviour currentEnemy)
    {
        EnemyBehaviour enemyTemp;
        for (int i = 0; i < IM.GetEnemies().Count; i++)
        {
            enemyTemp = IM.GetEnemies()[i].element.GetComponent<EnemyBehaviour>();

            // Unity's Vector3 == compares approximately, unlike the V3Equal calls elsewhere.
            if (enemyTemp.nextPos == currentEnemy.transform.position)
            {
                if (enemyTemp != currentEnemy)
                {
                    currentEnemy.nextPos = currentEnemy.transform.position;
                    enemyTemp.willHitPlayer = false;
                    FindAlternativePath(enemyTemp, null, false);
                    enemyTemp.WillHitPlayer();
                }
            }
        }
    }

    /// <summary>
    /// Returns false for a null list. Otherwise it is true when any enemy in the list other than
    /// Enemy itself targets NextPos.
    /// </summary>
    public bool EnemySamePosition(EnemyBehaviour Enemy, Vector3 NextPos, List<EnemyBehaviour> listEnemies)
    {
        if (listEnemies == null)
        {
            return false;
        }

        for (int i = 0; i < listEnemies.Count; i++)
        {
            if (listEnemies[i] == Enemy)
            {
                continue;
            }

            if (UtilsFunctions.V3Equal(listEnemies[i].nextPos, NextPos))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Tries neighbours in the order left, right, up, down and takes the first one that is not
    /// already in usedPosition, has no obstacle or player, and is not targeted by listEnemies. Each
    /// rejected cell is added to usedPosition, which is not cleared here, so the rejections carry
    /// over to later calls.
    /// </summary>
    public void FindAlternativePath(EnemyBehaviour otherEnemy, List<EnemyBehaviour> listEnemies, bool checkAgain = true)
    {
        Vector3 currentPosition = otherEnemy.transform.position;

        Vector3[] neightborhood = GetNeighborhood(currentPosition);

        int count = 1;

        if (!checkAgain)
        {
            // With checkAgain false, the outer loop runs up to four times instead of once.
            count = 4;
        }

        for (int i = 0; i < count; i++)
        {
            if (!otherEnemy.usedPosition.Contains(neightborhood[0]))
            {
                if (!HasBlock(neightborhood[0]) && !EnemySamePosition(otherEnemy, neightborhood[0], listEnemies))
                {
                    otherEnemy.nextPos = neightborhood[0];
                    count = 0;
                    break;
                }
                else
                {
                    otherEnemy.usedPosition.Add(neightborhood[0]);
                }
            }

            if (!otherEnemy.usedPosition.Contains(neightborhood[1]))
            {
                if (!HasBlock(neightborhood[1]) && !EnemySamePosition(otherEnemy, neightborhood[1], listEnemies))
                {
                    otherEnemy.nextPos = neightborhood[1];
                    count = 0;
                    break;
                }
                else
                {
                    otherEnemy.usedPosition.Add(neightborhood[1]);
                }
            }

            if (!otherEnemy.usedPosition.Contains(neightborhood[2]))
            {
                if (!HasBlock(neightborhood[2]) && !EnemySamePosition(otherEnemy, neightborhood[2], listEnemies))
                {
                    otherEnemy.nextPos = neightborhood[2];
                    count = 0;
                    break;
                }
                else
                {
                    otherEnemy.usedPosition.Add(neightborhood[2]);
                }
            }

            if (!otherEnemy.usedPosition.Contains(neightborhood[3]))
            {
                if (!HasBlock(neightborhood[3]) && !EnemySamePosition(otherEnemy, neightborhood[3], listEnemies))
                {
                    otherEnemy.nextPos = neightborhood[3];
                    count = 0;
                    break;
                }
                else
                {
                    otherEnemy.usedPosition.Add(neightborhood[3]);
                }
            }
        }

        // Example: when all four neighbours are rejected, usedPosition holds 4 cells, so the enemy
        // stays where it is and the whole list is resolved again.
        if (otherEnemy.usedPosition.Count == 4)
        {
            otherEnemy.nextPos = currentPosition;
            CheckEnemies();
            return;
        }

        if (checkAgain)
        {
            CheckEnemies();
        }
    }

    /// <summary>
    /// For each enemy that reported, except those with speed 0, it keeps nextPos if that cell is
    /// free. Otherwise it steps through the neighbours and stops at the first cell with no enemy,
    /// obstacle or player.
    /// </summary>
    void CheckEnemies()
    {
        for (int i = 0; i < listCheckEnemies.Count; i++)
        {
            EnemyBehaviour enemyTemp = listCheckEnemies[i];

            if (enemyTemp.speed == 0)
            {
                continue;
            }

            Vector3 currentPosition = enemyTemp.transform.position;

            Vector3[] neightborhood = GetNeighborhood(currentPosition);

            int j = 0;
            // An enemy that will take damage is held in place. HasEnemy treats its current cell as
            // taken for the others.
            if (enemyTemp.willTakeDamage)
            {
                enemyTemp.nextPos = currentPosition;
            }
            else
            {
                // Example: an enemy at (3,2) that targets (4,2), where an obstacle sits, tries
                // (2,2) first and keeps it if that cell is free. Otherwise it tries (4,2), (3,3)
                // and (3,1).
                while (HasEnemy(enemyTemp) || HasBlock(enemyTemp.nextPos))
                {
                    // All four neighbours have been tried, so the enemy falls back to its own
                    // cell.
                    if (j == neightborhood.Length)
                    {
                        enemyTemp.nextPos = currentPosition;

                        if (HasEnemy(enemyTemp))
                        {
                            // If its own cell is still contested, the enemy is moved to the end of
                            // the list and the whole list is resolved again, so the others claim
                            // cells first. The last entry is not moved, which ends the recursion.
                            if (i < listCheckEnemies.Count - 1)
                            {
                                listCheckEnemies.RemoveAt(i);
                                listCheckEnemies.Add(enemyTemp);
                                CheckEnemies();
                            }
                        }
                        break;
                    }

                    enemyTemp.nextPos = neightborhood[j++];
                }
            }
        }
    }

    /// <summary>
    /// Orthogonal cells one unit away in the order left, right, up, down. CheckEnemies and
    /// FindAlternativePath both depend on this order.
    /// </summary>
    Vector3[] GetNeighborhood(Vector3 position)
    {
        return new Vector3[] { position + Vector3.left, position + Vector3.right, position + Vector3.up, position + Vector3.down };
    }

    /// <summary>
    /// True when the rounded cell holds an Obstacle-tagged object or the player.
    /// </summary>
    public bool HasBlock(Vector3 position)
    {
        // Example: (2.6, -0.4, z) becomes (3, 0, 0). The z value is dropped, so only x and y are
        // compared.
        position = new Vector3(Mathf.Round(position.x), Mathf.Round(position.y));

        for (int i = 0; i < IM.GetObjects().Count; i++)
        {
            if (IM.GetObjects()[i].element.tag == "Obstacle")
            {
                Vector3 positionTemp = new Vector3(
                    Mathf.Round(IM.GetObjects()[i].element.transform.position.x),
                    Mathf.Round(IM.GetObjects()[i].element.transform.position.y));

                if (UtilsFunctions.V3Equal(positionTemp, position))
                {
                    return true;
                }
            }
        }

        // When no player exists, GetPlayerPosition returns Vector3.zero, so the origin then counts
        // as blocked.
        if (UtilsFunctions.V3Equal(GM.GetPlayerPosition(), position))
        {
            return true;
        }

        return false;
    }
}
