/*
 * Holds the portrait, frame, name and level labels, and the empty, selected and locked markers of
 * one recruit slot.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SoulsGame {
	public class Ui_Recruit_Slot : MonoBehaviour {
	public RawImage Portrait;
	public Image Frame;
	public Text NameLabel;
	public Text LevelLabel;
	public GameObject EmptyMarker;
	public GameObject SelectedMarker;
	public GameObject LockedMarker;
	}
}
