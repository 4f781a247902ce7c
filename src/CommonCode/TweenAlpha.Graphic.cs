/*
 * Fades the alpha of UI Graphic components between two values as the base Tween advances.
 * SetupTween picks the targets, either every Graphic in the children or only this object's own,
 * and disables the component when there are none. ApplyTween then writes the interpolated alpha
 * while leaving RGB unchanged.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode {
	/// <summary>
	/// Tween the alpha.
	/// </summary>
	public class TweenAlpha_Graphic : Tween {
		/// <summary>
		/// The color.
		/// </summary>
		private Graphic mColor;
		/// <summary>
		/// Filled only when _affectChild is true; otherwise mColor holds the single target.
		/// </summary>
		private Graphic[] colors;
		[SerializeField]
		private float _from = 1f;

		[SerializeField]
		private float _to = 1f;

		[SerializeField]
		private bool _affectChild = true;
		public TweenAlpha_Graphic() : base() {
		}
		/// <summary>
		/// Gets the target graphics.
		/// </summary>
		protected override void SetupTween() {
			if (this._affectChild) {
				this.colors = this.GetComponentsInChildren<Graphic>();
				if (this.colors.Length == 0) {
					this.enabled = false;
					return;
				}
			} else {
				this.mColor = this.GetComponent<Graphic>();
				if (this.mColor == null) {
					this.enabled = false;
				}
			}		
		}
		/// <summary>
		/// Applies the current alpha to the target graphics.
		/// </summary>
		protected override void ApplyTween() {
			float alpha = UnityExtensions.Lerp(this._from, this._to, this.CurveValue);
			if (this._affectChild) {
				int id_tar;
				Color tempc;
				for(id_tar = 0; id_tar < this.colors.Length; ++id_tar) { 
					// Color is a struct, so it is copied, its alpha changed and the copy assigned
					// back.
					tempc = this.colors[id_tar].color;
					tempc.a = alpha;
					this.colors[id_tar].color = tempc;
				}
			} else {
				Color tempc = this.mColor.color;
				tempc.a = alpha;
				this.mColor.color = tempc;
			}
		}
		/// <summary>
		/// Writes the alpha once at Start so the targets show the tween value at once.
		/// </summary>
		private void Start() {
			this.ApplyTween();
		}
	}
}
