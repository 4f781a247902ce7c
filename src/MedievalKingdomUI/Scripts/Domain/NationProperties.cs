using System;
using UnityEngine;

namespace MedievalKingdomUI.Scripts.Domain
{
    /// <summary>
    /// One nation of the pick screen: its name and the objects shown while it is selected.
    /// </summary>
    [Serializable]
    public class NationProperties
    {
        public string name;
        public GameObject character;
        public GameObject descriptionEmblem;
    }
}
