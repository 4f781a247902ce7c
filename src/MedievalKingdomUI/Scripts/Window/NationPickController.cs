/*
 * Lets the player cycle through a list of nations, showing only the selected nation's character
 * and emblem and putting its name in a label. Next, Previous and ChangeNation all go through
 * MoveBy, which hides the current entry, changes the shared index, then shows the new one.
 */
using System;
using MedievalKingdomUI.Scripts.Domain;
using UnityEngine;
using UnityEngine.UI;

namespace MedievalKingdomUI.Scripts.Window
{
    public class NationPickController : MonoBehaviour
    {
        public Text nameLabel;

        public NationProperties[] nations;

        private int selectedNationId = 0;

        private void MoveBy(int offset)
        {
            nations[selectedNationId].character.SetActive(false);
            nations[selectedNationId].descriptionEmblem.SetActive(false);

            selectedNationId += offset;

            // The index wraps to the other end of the list, so on three nations Next from 2 goes
            // to 0 and Previous from 0 goes to 2.
            if (selectedNationId >= nations.Length) selectedNationId = 0;
            else if (selectedNationId < 0) selectedNationId = nations.Length - 1;
        
            nations[selectedNationId].character.SetActive(true);
            nations[selectedNationId].descriptionEmblem.SetActive(true);
            
            nameLabel.text = nations[selectedNationId].name;
        }

        public void ChangeNation(int index)
        {
            if (index < 0) throw new ArgumentException();

            // Turns the absolute index into a step: asking for 3 while on 1 moves by 2.
            MoveBy(index - selectedNationId);
        }
        
        public void Next()
        {
            MoveBy(1);
        }

        public void Previous()
        {
            MoveBy(-1);
        }

        private void Start()
        {
            // With no nations to show, the whole picker is hidden.
            if (nations.Length < 1) gameObject.SetActive(false);
            
            selectedNationId = 0;
        }
    }
}
