using UnityEngine;

public partial class tk2dUIItem : MonoBehaviour
{


}
