/*
 * Fills and animates a stage info box on the world map. UpdateBox loads the stage JSON from
 * Resources, sets the name and description, and spawns one icon per distinct collected element. It
 * also adds an optional completion checkmark and builds hidden mission entries with stars.
 * ShowBriefing tweens the box to its expanded size, shifts the element row and checkmark down by
 * the description's preferred height, and locks map input until OnCompleteSize unlocks it and
 * shows the missions. CloseBriefing reverses this, and OnCompleteSizeClose clears the shared
 * briefing flag. Awake must run before UpdateBox, and UpdateBox before ShowBriefing, because each
 * relies on references the previous step assigns.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Keen.Utils;
using DG.Tweening;
using Keen.SaveLoad;

public class BoxDescriptionScript : MonoBehaviour {
    private GameManagerMain GM;
    public WorldMapManager _worldMap;
    public float tweenTime;
    public Ease tweenEase;

    private Text textName, textDescription;
    private Transform _Transform;
    private Image imgBox;
    private MapStats currentMap;
    private RectTransform rectTextDescription;
    private MissionStats currentMission;
    
    public int EXPANDED_HEIGHT = 190;
    public int EXPANDED_WIDTH = 330;
    /// <summary>
    /// Replaced in UpdateDescription with the description's preferred height plus 10.
    /// </summary>
    private int TEXT_EXPANDED_HEIGHT = 100;
    /// <summary>
    /// Alpha on a 0–255 scale, divided by 255 when applied because Color uses 0–1, so 219 gives
    /// about 0.86.
    /// </summary>
    private float EXPANDED_ALPHA = 219.0f;

    private float INITIAL_ALPHA = 100.0f;
    /// <summary>
    /// Overwritten in Awake with the description rect's authored width, which both tweens keep
    /// unchanged.
    /// </summary>
    private float TEXT_WIDTH = 240.0f;

    /// <summary>
    /// Raised in UpdateBox when element icons exist, so CloseBriefing shrinks back to the grown
    /// height rather than 61.
    /// </summary>
    private int INITIAL_HEIGHT = 61;
    private int INITIAL_WIDTH = 190;

    private int TEXT_INITIAL_HEIGHT;

    private GameObject elementsObject;
    /// <summary>
    /// Only rebuilt in UpdateBox when the save has a taken-elements list; otherwise it keeps its
    /// previous contents.
    /// </summary>
    public List<GameObject> ElementsBox;
    /// <summary>
    /// Holds mission entries created by UpdateMissions so ShowMissions can toggle them as a group.
    /// </summary>
    private List<GameObject> missionsList = new List<GameObject>();

    private RectTransform TransformBox;
    /// <summary>
    /// Can be null, so ShowBriefing, CloseBriefing and MoveCheckmark test it before use.
    /// </summary>
    public GameObject elementInstanceCheckmark;

    void Awake() {
        GM = GameManagerMain.instance;
        _Transform = transform;
        textName = _Transform.FindChild("TextName").GetComponent<Text>();
        textDescription = _Transform.FindChild("TextDescription").GetComponent<Text>();
        rectTextDescription = textDescription.transform.GetComponent<RectTransform>();
        // The description's authored size is captured here so CloseBriefing can tween back to it.
        TEXT_WIDTH = rectTextDescription.sizeDelta.x;
        TEXT_INITIAL_HEIGHT = (int)rectTextDescription.sizeDelta.y;
        imgBox = GetComponent<Image>();

        TransformBox = GetComponent<RectTransform>();
    }

    void Start () {    
    }

    void Update () {       
    }

    public void ShowBriefing() {

        Keen.Sound.SoundManager.instance.PlaySound(GM.ShowBriefingSFX, false);

        // Map input and movement stay off for the whole tween; OnCompleteSize turns them back on.
        _worldMap.inputEnabled = false;
        _worldMap.canMove = false;

        _worldMap.EnableBackButtons(true);
        _worldMap.EnableButtons(false);

        imgBox.color = new Color(imgBox.color.r, imgBox.color.g, imgBox.color.b, EXPANDED_ALPHA / 255);
        GetComponent<RectTransform>().DOSizeDelta(new Vector2(EXPANDED_WIDTH, EXPANDED_HEIGHT), tweenTime).SetEase(tweenEase).OnComplete(OnCompleteSize).SetLoops(0);
        rectTextDescription.DOSizeDelta(new Vector2(TEXT_WIDTH, TEXT_EXPANDED_HEIGHT), tweenTime).SetEase(tweenEase).SetLoops(0);

        // CloseBriefing moves up by the same preferredHeight, so the row returns to its place only
        // if the description text is unchanged between the two calls.
        elementsObject.transform.DOLocalMove(new Vector2(elementsObject.transform.localPosition.x, elementsObject.transform.localPosition.y - textDescription.preferredHeight), tweenTime).SetEase(tweenEase).SetLoops(0);
        if(elementInstanceCheckmark)
            elementInstanceCheckmark.transform.DOLocalMove(new Vector2(elementInstanceCheckmark.transform.localPosition.x, elementInstanceCheckmark.transform.localPosition.y - textDescription.preferredHeight), tweenTime).SetEase(tweenEase).SetLoops(0);
        // A large sibling index moves the box to the end of its parent's order, and UI draws later
        // siblings over earlier ones.
        transform.SetSiblingIndex(99);
    }

    public void CloseBriefing() {

        // showingBriefering is only set true in OnCompleteSize, so a close before the expand tween
        // finishes is ignored.
        if (_worldMap.startingGame || !_worldMap.showingBriefering)
            return;

        Keen.Sound.SoundManager.instance.PlaySound(GM.CloseBriefingSFX, false);
        
        _worldMap.BackToStage();
        _worldMap.SetFocus(_worldMap.currentIndex, 0);
        _worldMap.EnableButtons(true);
        // Input is re-enabled by OnCompleteSizeClose once the shrink tween ends.
        _worldMap.inputEnabled = false;
        _worldMap.EnableBackButtons(false);
        ShowMissions(false);

        imgBox.color = new Color(imgBox.color.r, imgBox.color.g, imgBox.color.b, INITIAL_ALPHA / 255);
        GetComponent<RectTransform>().DOSizeDelta(new Vector2(INITIAL_WIDTH, INITIAL_HEIGHT), tweenTime).SetEase(tweenEase).OnComplete(OnCompleteSizeClose).SetLoops(0);
        rectTextDescription.DOSizeDelta(new Vector2(TEXT_WIDTH, TEXT_INITIAL_HEIGHT), tweenTime).SetEase(tweenEase).SetLoops(0);

        elementsObject.transform.DOLocalMove(new Vector2(elementsObject.transform.localPosition.x, elementsObject.transform.localPosition.y + textDescription.preferredHeight), tweenTime).SetEase(tweenEase).SetLoops(0);
        if(elementInstanceCheckmark)
            elementInstanceCheckmark.transform.DOLocalMove(new Vector2(elementInstanceCheckmark.transform.localPosition.x, elementInstanceCheckmark.transform.localPosition.y + textDescription.preferredHeight), tweenTime).SetEase(tweenEase).SetLoops(0);

        _worldMap.SetFocus(_worldMap.currentIndex, 0);
    }

    /// <summary>
    /// Tween callback for the shrink started in CloseBriefing.
    /// </summary>
    public void OnCompleteSizeClose() {
        _worldMap.showingBriefering = false;
        _worldMap.inputEnabled = true;
    }

    public void ChangeTextSize(Vector2 newValue) {
        rectTextDescription.sizeDelta = new Vector2(newValue.x, newValue.y);
    }

    public void ChangeElementsPosition(Vector2 newValue) {
        elementsObject.transform.localPosition = newValue;
    }

    /// <summary>
    /// Unlike MoveCheckmark, this does not test for a null checkmark, so the checkmark must already
    /// exist.
    /// </summary>
    public void ChangeCheckmarkPosition(Vector2 newValue) {
        elementInstanceCheckmark.transform.localPosition = newValue;
    }

    private void MoveElements(Vector3 position) {
        elementsObject.transform.localPosition = position;
    }

    private void MoveCheckmark(Vector3 position) {
        if (elementInstanceCheckmark) {
            elementInstanceCheckmark.transform.localPosition = position;
        }
    }

    /// <summary>
    /// Tween callback for the expand started in ShowBriefing.
    /// </summary>
    public void OnCompleteSize() {
        _worldMap.showingBriefering = true;
        _worldMap.canMove = true;
        _worldMap.inputEnabled = true;

        ShowMissions(true);
    }

    public void changeSizeBox(Vector2 newValue) {
        GetComponent<RectTransform>().sizeDelta = newValue;
    }

    /// <summary>
    /// mapNumber must parse as an int or int.Parse throws, and a TextAsset must exist at
    /// Maps/&lt;mapNumber&gt;, or file.text throws on null.
    /// </summary>
    public void UpdateBox(string mapNumber, GameObject missionPF) {

        string path = "Maps/" + mapNumber;
        var file = Resources.Load(path) as TextAsset;
        var mapJson = file.text;

        currentMap = GameSave.CurrentGame.GetMap(int.Parse(mapNumber));
        currentMission = GameSave.CurrentGame.GetMission(int.Parse(mapNumber));

        var stageData = Newtonsoft.Json.JsonConvert.DeserializeObject<RootObject>(mapJson);
        elementsObject = transform.FindChild("Elements").gameObject;
        RectTransform ElementsTransform = elementsObject.GetComponent<RectTransform>();

        // Only the second layer's objects are scanned, so the JSON needs at least two layers.
        List<ObjectMap> objectsInMap = stageData.layers[1].objects;

        int totalElements = 0;
        float offsetSprite = 0;


        // totalElements is used only to decide whether the checkmark is added.
        for (int i = 0; i < objectsInMap.Count; i++) {
            if(CheckType.isElementType(objectsInMap[i].gid)) {
                totalElements++;
            }
        }

        if (currentMap != null && currentMap.elementsTaken != null)
        {
            ElementsBox = new List<GameObject>();

            // Removes duplicates but keeps first-seen order; taken [2,0,2] gives [2,0].
            List<int> previousElements = new List<int>();

            for (int e = 0; e < currentMap.elementsTaken.Count; e++) {
                if(!previousElements.Contains(currentMap.elementsTaken[e]))
                    previousElements.Add(currentMap.elementsTaken[e]);
            }

            // Three distinct elements give 0.35. When any icon is created, the anchors are reset
            // to (0,1) below, so this value only stays for an empty list (0.05).
            ElementsTransform.anchorMax = new Vector2((0.1f * previousElements.Count) + 0.05f, ElementsTransform.anchorMax.y);
            
            for (int i = 0; i < previousElements.Count; i++) {
                // Each saved element id is used directly as an index into
                // GameManagerMain.instance.Elements, so it must be in range.
                GameObject instantiatedElement = Instantiate(GameManagerMain.instance.Elements[previousElements[i]].ElementPF , Vector3.zero, Quaternion.identity);
                instantiatedElement.transform.SetParent(elementsObject.transform, false);
                
                ElementsBox.Add(instantiatedElement);
        
                // On the last-played map with a collected element, icons start hidden; otherwise
                // ShowElement activates each one and widens the row.
                if(int.Parse(mapNumber) == GamePrefs.lastMap && GamePrefs.ElementCollected > 0) {
                    instantiatedElement.SetActive(false);
                } else {
                    ShowElement(i);
                }
            }


            // Sets the checkmark's x offset for 1 to 4 icons; any other count leaves it at 0.
            switch(previousElements.Count) {
                case 1:
                    offsetSprite = 40f;
                    break;

                case 2:
                    offsetSprite = 65f;
                    break;

                case 3:
                    offsetSprite = 85f;
                    break;

                case 4:
                    offsetSprite = 110f;
                    break;
            }

            // The checkmark is added only when the distinct taken count equals the stage's element
            // count and the stage has elements.
            if (previousElements.Count == totalElements && totalElements > 0) {

                // Places the checkmark 7 units below the element row.
                float yPos = elementsObject.transform.localPosition.y - 7f;
                
                elementInstanceCheckmark = Instantiate(GameManagerMain.instance.CheckmarkPF, new Vector3(0.0f, yPos, 0.0f), Quaternion.identity);
                RectTransform checkmarkTransform = elementInstanceCheckmark.GetComponent<RectTransform>();
                checkmarkTransform.sizeDelta = new Vector2(15f, 30f);
                checkmarkTransform.anchorMin = new Vector2(0.0f, 1.0f);
                checkmarkTransform.anchorMax = new Vector2(0.0f, 1.0f);
                // The position is set before parenting, and SetParent with false keeps these
                // values as the local offset under the box.
                checkmarkTransform.transform.position = new Vector3(offsetSprite, checkmarkTransform.transform.position.y);
                
                elementInstanceCheckmark.transform.SetParent(transform, false);
                // The checkmark's visibility follows the first icon, so it starts hidden when the
                // icons do.
                elementInstanceCheckmark.SetActive(ElementsBox[0].activeInHierarchy);

            }
        }
    
        if(ElementsBox.Count > 0) {
            ElementsTransform.anchorMin = new Vector2(0.0f, 1.0f);
            ElementsTransform.anchorMax = new Vector2(0.0f, 1.0f);
            // The width is 22.5 per icon when the first icon is active, so 3 icons give 67.5. It
            // is 0 when the icons start hidden.
            ElementsTransform.sizeDelta = new Vector2((ElementsBox[0].activeInHierarchy ? ElementsBox.Count * 22.5f : 0.0f), ElementsTransform.sizeDelta.y);
        }

        // The missions prefab is optional; when Rooms/<mapNumber>/Missions is absent, no mission
        // entries or stars are built.
        GameObject missions = Resources.Load("Rooms/" + mapNumber + "/Missions") as GameObject;

        if (missions != null) {
            UpdateMissions(missions.GetComponent<MissionsMenu>(), missionPF);
        }

        UpdateName(stageData.properties.stage_name);
        UpdateDescription(stageData.properties.stage_description);

        if(ElementsBox != null && ElementsBox.Count > 0) {
            // The box grows by the row height plus 0.5, and the result becomes the height
            // CloseBriefing returns to.
            TransformBox.sizeDelta = new Vector2(TransformBox.sizeDelta.x, TransformBox.sizeDelta.y + ElementsTransform.sizeDelta.y + 0.5f);
            INITIAL_HEIGHT = (int)TransformBox.sizeDelta.y;
        } 
    }

    /// <summary>
    /// The width assumes icons are revealed in index order: index 2 gives 67.5, covering three
    /// icons.
    /// </summary>
    public void ShowElement(int indexElement)
    {
        ElementsBox[indexElement].SetActive(true);
        elementsObject.GetComponent<RectTransform>().sizeDelta = new Vector2((indexElement + 1) * 22.5f, elementsObject.GetComponent<RectTransform>().sizeDelta.y);
    }

    /// <summary>
    /// The checkmark must have been created by UpdateBox first.
    /// </summary>
    public void ShowCheckmark() {
        elementInstanceCheckmark.SetActive(true);
    }

    /// <summary>
    /// Builds up to three entries: COMPLETED always fills the first slot, then missionsMenu[0] and
    /// [1]. NONE slots are skipped, and missionsMenu needs at least two items.
    /// </summary>
    private void UpdateMissions(MissionsMenu missionMenu, GameObject missionPF) {

        GameObject stars = transform.FindChild("Stars").gameObject;

        GameObject gameMissionPf;
        float heightElement = 0;

        Missions[] ms = new Missions[3];
        ms[0] = Missions.COMPLETED;
        ms[1] = missionMenu.missionsMenu[0];
        ms[2] = missionMenu.missionsMenu[1];

        for (int i = 0; i < ms.Length; i++) {
            if (ms[i] != Missions.NONE) {
                
                // The y offset depends on the slot, not on the count shown, so a skipped slot
                // leaves a gap.
                switch (i) {
                    case 0:
                        heightElement = -10;
                        break;

                    case 1:
                        heightElement = -65;
                        break;

                    case 2:
                        heightElement = -120;
                        break;

                }

                gameMissionPf = Object.Instantiate(missionPF);
                // As with the checkmark, this position becomes the local position once SetParent
                // is called with false.
                gameMissionPf.transform.position = new Vector3(255, heightElement);
                gameMissionPf.GetComponent<RectTransform>().anchorMin = new Vector2(0.0f, 1.0f);
                gameMissionPf.GetComponent<RectTransform>().anchorMax = new Vector2(0.0f, 1.0f);
                gameMissionPf.GetComponent<RectTransform>().sizeDelta = new Vector2(150.0f, 100.0f);
                gameMissionPf.GetComponent<MissionTextUpdate>().UpdateMissionInfo(missionMenu, ms[i]);
                gameMissionPf.transform.SetParent(transform, false);

                missionsList.Add(gameMissionPf);

                GameObject instantiatedStar;

                // completedMissions is a bit set, so 130 (128|2) marks COMPLETED and MAX_TIME as
                // done.
                if (currentMission != null && (currentMission.completedMissions & (int)ms[i]) != 0) {
                    gameMissionPf.transform.FindChild("Star").GetComponent<Image>().sprite = _worldMap.Star;
                    instantiatedStar = Instantiate(_worldMap.smallStar, Vector3.zero, Quaternion.identity);
                } else {
                    gameMissionPf.transform.FindChild("Star").GetComponent<Image>().sprite = _worldMap.emptyStar;
                    instantiatedStar = Instantiate(_worldMap.smallEmptyStar, Vector3.zero, Quaternion.identity);
                }

                // SetParent without a second argument keeps the star's world position instead of
                // its local values.
                instantiatedStar.transform.SetParent(stars.transform);
            }
        }

        // Entries stay hidden until OnCompleteSize shows them.
        ShowMissions(false);
    }

    /// <summary>
    /// When showing, SelectButton is called once per entry, and not at all if the list is empty.
    /// </summary>
    private void ShowMissions(bool show) {
        foreach (GameObject missionPF in missionsList) {
            if (!show)
                missionPF.SetActive(false);
            else {
                _worldMap.SelectButton();
                missionPF.SetActive(true);
            }
        }
    }

    private void UpdateName(string stageName) {
        textName.text = stageName;
    }

    private void UpdateDescription(string stageDescription) {

        textDescription.text = stageDescription;

        // A preferred height of 83.4 gives 93, the target of the expand tween.
        TEXT_EXPANDED_HEIGHT = ((int)textDescription.preferredHeight) + 10;
    }

}
