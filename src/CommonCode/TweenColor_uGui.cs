/*
 * Blends the color of uGUI Graphic components between two serialized colors by the base tween's
 * curve value; SetupTween picks the targets once and ApplyTween writes the blended color to them.
 */
using UnityEngine;
using UnityEngine.UI;
namespace CommonCode
{
	public class TweenColor_uGui : Tween
	{
		[SerializeField]
		private Color _from = new Color(1f, 1f, 1f, 1f);
		[SerializeField]
		private Color _to = new Color(1f, 1f, 1f, 1f);
		[SerializeField]
		private bool _affectChild = true;
		private Graphic uiGraphic;
		private Graphic[] uiGraphics;
		protected override void SetupTween()
		{
			if (this._affectChild)
			{
				// Also finds a Graphic on this object itself; if none is found, the component
				// disables itself.
				this.uiGraphics = base.GetComponentsInChildren<Graphic>();
				if (this.uiGraphics.Length == 0)
				{
					base.enabled = false;
				}
			}
			else
			{
				this.uiGraphic = base.GetComponent<Graphic>();
				if (this.uiGraphic == null)
				{
					base.enabled = false;
				}
			}
		}
		protected override void ApplyTween()
		{
			// Color.Lerp clamps the curve value to 0..1, so overshooting curves stop at _from or
			// _to.
			Color color = Color.Lerp(this._from, this._to, this.CurveValue);
			if (this._affectChild)
			{
				for (int i = 0; i < this.uiGraphics.Length; i++)
				{
					this.uiGraphics[i].color = color;
				}
				return;
			}
			this.uiGraphic.color = color;
		}
		private void Start()
		{
			this.ApplyTween();
		}
	}
}
