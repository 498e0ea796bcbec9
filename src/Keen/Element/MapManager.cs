/*
 * Finds map elements under this object's first child by rounded grid cell and passes state changes
 * or animation calls to their door, switch or switch-group components. Most methods first shift
 * the given position by GamePrefs.XMap and YMap into map cells, then call FindElementByPrefab,
 * which scans the room's children and descends only into SwitchGroup containers. Inactive elements
 * never match, and when a lookup finds nothing the caller does nothing or returns false.
 * FindPrefabByElement uses unshifted world positions and looks for neighbours exactly one unit
 * away.
 */
using Keen.Utils;
using UnityEngine;

namespace Keen.Element
{
	public class MapManager : MonoBehaviour
	{
		public void ChangeDoorState(Vector3 position, DoorIconScript.DOOR_STATE state = DoorIconScript.DOOR_STATE.CLOSED)
		{
			Vector3 cell = new Vector3(position.x + GamePrefs.XMap, position.y + GamePrefs.YMap, 0f);
			// Edge cells are moved one step inward (y 8 to 7, y 0 to 1, x 0 to 1, x 14 to 13), but
			// only the first matching test applies, so a corner such as (0, 8) becomes (0, 7) with
			// x still 0.
			if (cell.y == 8f)
			{
				cell.y -= 1f;
			}
			else if (cell.y == 0f)
			{
				cell.y += 1f;
			}
			else if (cell.x == 0f)
			{
				cell.x += 1f;
			}
			else if (cell.x == 14f)
			{
				cell.x -= 1f;
			}
			Transform element = FindElementByPrefab(cell, "DoorIconScript");
			if (element)
			{
				element.GetComponent<DoorIconScript>().SetState(state);
			}
		}

		public void ChangeSwitchState(Vector3 position, bool playSound, bool state = true)
		{
			// Switch positions are rounded before the offset is added, so (2.6, 3.4) with zero
			// offsets becomes cell (3, 3).
			Transform element = FindElementByPrefab(new Vector3(Mathf.RoundToInt(position.x) + GamePrefs.XMap, Mathf.RoundToInt(position.y) + GamePrefs.YMap, 0f), "SwitchIconScript");
			if (element && element.GetComponent<SwitchIconScript>())
			{
				element.GetComponent<SwitchIconScript>().SetState(state, playSound);
			}
		}

		public void SwitchCompleted(Vector3 position)
		{
			Transform element = FindElementByPrefab(new Vector3(Mathf.RoundToInt(position.x) + GamePrefs.XMap, Mathf.RoundToInt(position.y) + GamePrefs.YMap, 0f), "SwitchIconScript");
			// The group is reached through the icon's parent, so a switch that is not nested under
			// a SwitchGroup is ignored.
			if (element && element.parent.GetComponent<SwitchGroup>())
			{
				element.parent.GetComponent<SwitchGroup>().Completed();
			}
		}

		public void PlayDoorAnimation(Vector3 position)
		{
			Vector3 cell = new Vector3(position.x + GamePrefs.XMap, position.y + GamePrefs.YMap, 0f);
			Transform element = FindElementByPrefab(cell, "DoorAnimation");
			if (element && element.GetComponent<DoorAnimation>())
			{
				element.GetComponent<DoorAnimation>().Play();
			}
		}

		public void PlayDoorTransition(Vector3 position)
		{
			Vector3 cell = new Vector3(position.x + GamePrefs.XMap, position.y + GamePrefs.YMap, 0f);
			Transform element = FindElementByPrefab(cell, "DoorAnimation");
			if (element && element.GetComponent<DoorAnimation>())
			{
				element.GetComponent<DoorAnimation>().PlayTransitionDoor();
			}
		}

		public void PlayCloseAnimation(Vector3 position)
		{
			Vector3 cell = new Vector3(position.x + GamePrefs.XMap, position.y + GamePrefs.YMap, 0f);
			Transform element = FindElementByPrefab(cell, "DoorAnimation");
			if (element && element.GetComponent<DoorAnimation>())
			{
				element.GetComponent<DoorAnimation>().PlayBackwards();
			}
		}

		public bool hasAnimation(Vector3 position)
		{
			Vector3 cell = new Vector3(position.x + GamePrefs.XMap, position.y + GamePrefs.YMap, 0f);
			// With no script filter, the first active element on the cell is returned, so this
			// gives false if that element lacks DoorAnimation even when another element on the
			// same cell has one.
			Transform element = FindElementByPrefab(cell);
			if (element && element.GetComponent<DoorAnimation>())
			{
				return true;
			}
			return false;
		}

		public bool isDoorPlaying(Vector3 position)
		{
			Vector3 cell = new Vector3(position.x + GamePrefs.XMap, position.y + GamePrefs.YMap, 0f);
			Transform element = FindElementByPrefab(cell);
			if (element && element.GetComponent<DoorAnimation>())
			{
				return element.GetComponent<DoorAnimation>().isPlaying();
			}
			return false;
		}

		public Transform FindElementByPrefab(Vector3 position, string scriptName = "")
		{
			// Only the first child is searched as the room, so this object needs at least one
			// child.
			Transform room = transform.GetChild(0);
			for (int i = 0; i < room.childCount; i++)
			{
				Transform child = room.GetChild(i);
				Transform found = CompareElement(scriptName, position, child);
				if (found)
				{
					return found;
				}
			}
			return null;
		}

		private Transform CompareElement(string scriptName, Vector3 position, Transform currentElement)
		{
			// The element's local position is rounded and the query is floored, so a query of
			// (3.7, 2.2) matches an element at local (3.4, 2.0).
			Vector3 elementCell = new Vector3(Mathf.RoundToInt(currentElement.localPosition.x), Mathf.RoundToInt(currentElement.localPosition.y), 0f);
			if (Mathf.FloorToInt(elementCell.x) == Mathf.FloorToInt(position.x) && Mathf.FloorToInt(elementCell.y) == Mathf.FloorToInt(position.y) && currentElement.gameObject.activeInHierarchy)
			{
				// Any script name other than the three handled here never matches.
				if (scriptName == string.Empty)
				{
					return currentElement;
				}
				if (scriptName == "DoorIconScript" && currentElement.GetComponent<DoorIconScript>() != null)
				{
					return currentElement;
				}
				if (scriptName == "SwitchIconScript" && currentElement.GetComponent<SwitchIconScript>() != null)
				{
					return currentElement;
				}
				if (scriptName == "DoorAnimation" && currentElement.GetComponent<DoorAnimation>() != null)
				{
					return currentElement;
				}
			}
			// Children of a SwitchGroup are searched even when the group itself sits on the cell
			// but failed the script filter.
			if (currentElement.childCount > 0 && currentElement.GetComponent<SwitchGroup>())
			{
				for (int i = 0; i < currentElement.childCount; i++)
				{
					Transform found = CompareElement(scriptName, position, currentElement.GetChild(i));
					if (found)
					{
						return found;
					}
				}
			}
			return null;
		}

		public Transform FindPrefabByElement(Vector3 position, string scriptName = "")
		{
			Transform room = transform.GetChild(0);
			for (int i = 0; i < room.childCount; i++)
			{
				// World position is used here, with no map offset and no recursion into groups.
				Vector3 childPosition = new Vector3(Mathf.RoundToInt(room.GetChild(i).position.x), Mathf.RoundToInt(room.GetChild(i).position.y), 0f);
				// The distance must be exactly 1, so for (5, 3) a child at (6, 3) matches and a
				// diagonal child at (6, 4), about 1.41 away, does not.
				if (Vector3.Distance(childPosition, position) == 1f && room.GetChild(i).gameObject.activeInHierarchy)
				{
					if (scriptName == string.Empty)
					{
						return room.GetChild(i);
					}
					if (scriptName == "DoorIconScript" && room.GetChild(i).GetComponent<DoorIconScript>() != null)
					{
						return room.GetChild(i);
					}
					if (scriptName == "Trigger" && room.GetChild(i).GetComponent<Trigger>() != null)
					{
						return room.GetChild(i);
					}
				}
			}
			return null;
		}
	}
}
