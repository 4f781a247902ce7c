/*
 * A demo controller that takes its child objects, sorted by name, as effect templates and lets the
 * user cycle through them with the arrow keys or UI buttons. A left click on the ground collider
 * spawns a copy of the selected template. Spawned copies are kept in a list: Delete destroys them
 * all, and a coroutine drops destroyed entries every five seconds. The toggle methods flip ground
 * visibility, slow motion and camera rotation, dimming each toggle's panel to one third alpha when
 * it is off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CFX_Demo_New : MonoBehaviour
{

	public Renderer GroundRenderer;
	public Collider GroundCollider;

	[Space]

	public Image PrimaryPanelImage;
	public Text PrimaryPanelLabel;

	public Image SecondaryPanelImage;
	public Text SecondaryPanelLabel;

	public Image TertiaryPanelImage;
	public Text TertiaryLabelText;

	[Space]

	public Text NameLabel;
	public Text CounterLabel;

	private GameObject[] effects;
	private int currentEffect = 0;

	private bool slowMo = false;

	private List<GameObject> instances = new List<GameObject>();

	private Vector3 oldCameraPos;
	private Quaternion oldCameraRot;
	void Awake()
	{
		// Sort effects objects
		List<GameObject> objectsList = new List<GameObject>();
		int childrenCount = transform.childCount;
		for (int i = 0; i < childrenCount; i++)
		{
			objectsList.Add(transform.GetChild(i).gameObject);
		}
		// Sorting by name sets the cycling order no matter how the children are ordered, so
		// children "B", "A" give effects[0] = "A".
		objectsList.Sort((o1, o2) => o1.name.CompareTo(o2.name));

		effects = objectsList.ToArray();

		// Saved once here so that a middle click can restore the camera's starting pose.
		oldCameraPos = Camera.main.transform.position;
		oldCameraRot = Camera.main.transform.rotation;

		// Launch coroutine
		StartCoroutine("RandomSpawnsCoroutine");

		// Setup UI
		SetupUI();
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.LeftArrow))
		{
			OnPreviousEffect();
		}
		else if (Input.GetKeyDown(KeyCode.RightArrow))
		{
			OnNextEffect();
		}
		else if (Input.GetKeyDown(KeyCode.Delete))
		{
			RemoveEffects();
		}

		if (Input.GetMouseButtonDown(0))
		{
			// Create a particle if hit
			RaycastHit hit;
			if (GroundCollider.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 9999f))
			{
				GameObject instance = SpawnEffect();
				// SpawnEffect has already set x and z to zero, so adding the instance's position
				// keeps the template's height above the hit point.
				instance.transform.position = hit.point + instance.transform.position;
			}
		}

		// Zoom camera
		float scroll = Input.GetAxis("Mouse ScrollWheel");
		if (scroll != 0.0f)
		{
			// Each scroll event moves the camera exactly one unit along its facing direction,
			// whatever the scroll amount.
			Camera.main.transform.Translate(Vector3.forward * (scroll < 0.0f ? -1.0f : 1.0f), Space.Self);
		}

		if (Input.GetMouseButtonDown(2))
		{
			Camera.main.transform.position = oldCameraPos;
			Camera.main.transform.rotation = oldCameraRot;
		}
	}

	private IEnumerator RandomSpawnsCoroutine()
	{
		while (true)
		{
			yield return new WaitForSeconds(5.0f);

			// Walking backwards keeps the remaining indices valid while entries are removed; an
			// entry compares equal to null once Unity has destroyed its object.
			for (int i = instances.Count - 1; i >= 0; i--)
			{
				if (instances[i] == null)
				{
					instances.RemoveAt(i);
				}
			}
		}
	}

	private GameObject SpawnEffect()
	{
		GameObject instance = Instantiate(effects[currentEffect]);
		instance.transform.position = new Vector3(0f, instance.transform.position.y, 0f);
		instance.SetActive(true);

		ParticleSystem ps = instance.GetComponent<ParticleSystem>();
		if (ps != null)
		{
			// Only looping particle systems get these two added components.
			if (ps.main.loop)
			{
				ps.gameObject.AddComponent<CFX_AutoStopLoopedEffect>();
				ps.gameObject.AddComponent<CFX_AutoDestructShuriken>();
			}
		}

		instances.Add(instance);
		return instance;
	}

	private void SetupUI()
	{
		NameLabel.text = effects[currentEffect].name;
		// Indices are shown from one and zero-padded, so index 2 of 12 effects reads "03/12".
		CounterLabel.text = (currentEffect + 1).ToString("00") + "/" + effects.Length.ToString("00");
	}

	private void RemoveEffects()
	{
		for (int i = instances.Count - 1; i >= 0; i--)
		{
			if (instances[i] != null)
			{
				Destroy(instances[i]);
			}
			// The entry is removed even when it is already null, so the list always ends up empty.
			instances.RemoveAt(i);
		}
	}

	public void OnToggleGround()
	{
		GroundRenderer.enabled = !GroundRenderer.enabled;

		Color col = Color.white;
		col.a = (GroundRenderer.enabled ? 1.0f : 0.33f);

		TertiaryPanelImage.color = col;
		TertiaryLabelText.color = col;
	}

	public void OnToggleSlowMo()
	{
		slowMo = !slowMo;

		Color col = Color.white;
		if (slowMo == true)
		{
			// At 0.33, game time runs at a third of real time.
			Time.timeScale = 0.33f;
			col.a = 1.0f;
		}
		else
		{
			Time.timeScale = 1.0f;
			col.a = 0.33f;
		}

		PrimaryPanelImage.color = col;
		PrimaryPanelLabel.color = col;
	}

	public void OnNextEffect()
	{
		currentEffect += 1;
		if (currentEffect >= effects.Length)
		{
			// Wraps from the last effect back to the first; OnPreviousEffect wraps the other way.
			currentEffect = 0;
		}

		SetupUI();
	}

	public void OnPreviousEffect()
	{
		currentEffect -= 1;
		if (currentEffect < 0)
		{
			currentEffect = effects.Length - 1;
		}

		SetupUI();
	}

	public void OnToggleCamera()
	{
		CFX_Demo_RotateCamera.RotationEnabled = !CFX_Demo_RotateCamera.RotationEnabled;

		Color col = Color.white;
		col.a = (CFX_Demo_RotateCamera.RotationEnabled ? 1.0f : 0.33f);

		SecondaryPanelImage.color = col;
		SecondaryPanelLabel.color = col;
	}
}
