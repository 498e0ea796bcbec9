/*
 * Serializable struct holding one prefab reference, so it can be set in the Inspector.
 */
using UnityEngine;

[System.Serializable]
    public struct ELEMENT_INFO
    {
        public GameObject ElementPF;
    }
