/*
 * Clamps a progress value to 0..1 and, while playing, shows it through the first assigned of a
 * clipped sprite, a fill transform's X scale or a sliced sprite's width. The completed flag makes
 * the completion callbacks and message fire once each time the value reaches 1, and re-arms them
 * when it drops below 1.
 */
using UnityEngine;

[AddComponentMenu("2D Toolkit/UI/tk2dUIProgressBar")]
public partial class tk2dUIProgressBar : MonoBehaviour
{
	public Transform FillTransform;

	public tk2dClippedSprite ClippedSprite;

	public tk2dSlicedSprite SlicedSprite;

	private bool BoundsCached;

	[SerializeField]
	private float percent;

	private bool completed;

	public GameObject MessageTarget;

	public float Value
	{
		get
		{
			return this.percent;
		}
		set
		{
			this.percent = Mathf.Clamp(value, 0f, 1f);
			if (Application.isPlaying)
			{
				if (this.ClippedSprite != null)
				{
					this.ClippedSprite.SetClipMax(new Vector2(this.percent, 1f));
				}
				else if (this.FillTransform != null)
				{
					this.FillTransform.localScale = new Vector3(this.percent, this.FillTransform.localScale.y, this.FillTransform.localScale.z);
				}
				else if (this.SlicedSprite != null)
				{
					this.CacheSlicedBounds();
					// Width interpolates between the cached start and end X; for example, start 0,
					// end 200 and percent 0.25 give 50.
					float x = Mathf.Lerp(this.startPosition.x, this.endPosition.x, this.percent);
					this.currentPosition.Set(x, this.endPosition.y);
					this.SlicedSprite.dimensions = this.currentPosition;
				}
				if (!this.completed && this.percent == 1f)
				{
					this.completed = true;
					if (this.completedHandlers != null)
					{
						this.completedHandlers();
					}
					if (this.MessageTarget != null && this.CompletionMessage.Length > 0)
					{
						// RequireReceiver makes Unity log an error if no component on the target
						// handles the message.
						this.MessageTarget.SendMessage(this.CompletionMessage, this, SendMessageOptions.RequireReceiver);
					}
				}
				else if (this.completed && this.percent < 1f)
				{
					this.completed = false;
				}
			}
		}
	}
}
