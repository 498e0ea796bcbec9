/*
 * Stores a collectible's name, map, room, 2D position and integer type as serializable fields that
 * are compared field by field.
 */
using System;
using UnityEngine;
namespace Keen.Utils
{
	[Serializable]
	public struct CollectibleSerial
	{
		public string name;
		public string map;
		public string room;
		
		public float xPos;
		public float yPos;
		
		
		public int idType;
		
		/// <summary>
		/// Only x and y of the position are kept; z is dropped.
		/// </summary>
		public CollectibleSerial(string name, Vector3 position, string map, string room, int idType)
		{
			this.name = name;
			this.map = map;
			this.room = room;
			
			this.idType = idType;
			
			this.xPos = position.x;
			this.yPos = position.y;
		}
		
		/// <summary>
		/// Two serials are equal only when all six fields match, with positions compared as exact
		/// floats.
		/// </summary>
		public override bool Equals(object obj)
		{
			CollectibleSerial serial = (CollectibleSerial) obj;
			return (serial.name == this.name) 
				&& (serial.xPos == xPos)
				&& (serial.yPos == yPos)
				&& (serial.room == room)
				&& (serial.map == map)
				&& (serial.idType == idType);
		}
		
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}
}
