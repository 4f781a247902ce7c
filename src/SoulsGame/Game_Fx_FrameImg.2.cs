/*
 * Builds a four-corner quad mesh whose offset and scale come from a '>'-separated spec string, and
 * drives a sprite-sheet animation plus alpha and sorting values on a child MeshRenderer through a
 * shared MaterialPropertyBlock. BuildEffectFrameMesh replaces the child MeshFilter's mesh, and the
 * two Animate methods pick a grid cell from elapsed time. The setters all write to meshRenderer,
 * so one of the Cache methods has to have filled that field before any of them run.
 */
using System;
using UnityEngine;

namespace SoulsGame
{
    public partial class Game_Fx_FrameImg : Game_Fx
    {
        private void BuildEffectFrameMesh(int width, int height, string spec)
        {
            // Half-extents come from the size; width 2, height 1 gives num 706 and num2 1712
            // before scaling.
            float num = (float)width * 353f;
            float num2 = (float)height * 1712f;
            string[] array = UnityExtensions.Split2(spec, '>');
            // Element 1 of the split spec chooses the offset; with the example sizes, "keep"
            // yields (-706, 1712).
            string text = array[1];
            Vector2 vector;
            if (text == "keep")
            {
                vector = new Vector2(-num, num2);
            }
            else if (text == "audio/snd/")
            {
                vector = new Vector2(num, num2);
            }
            else if (text == "cardBg")
            {
                vector = new Vector2(-num, 1502f);
            }
            else if (text == "isGlbVal game:main < 3")
            {
                vector = new Vector2(-num, -num2);
            }
            else if (text == "enemy")
            {
                vector = new Vector2(1682f, -num2);
            }
            else if (text == "Splash")
            {
                vector = new Vector2(num, -num2);
            }
            else if (text == "%")
            {
                vector = new Vector2(1370f, (float)height);
            }
            else if (text == null || text == "showUi")
            {
                vector = new Vector2(1035f, 1339f);
            }
            else if (text == "Empty")
            {
                vector = new Vector2(num, 464f);
            }
            else
            {
                string[] array2 = array[1].Split(new char[]
                {
                    '\u0012'
                });
                vector = new Vector2(UnityExtensions.ReadOr<float>(array2, 1, 1257f) - num, UnityExtensions.ReadOr<float>(array2, 0, 1448f) - num2);
            }
            string[] gdit = array;
            // Element 2 of the spec, with 1671 as the fallback, scales the extents and the offset
            // together, so the offset keeps its size relative to the quad.
            float num3 = UnityExtensions.ReadOr<float>(gdit, 2, 1671f);
            num *= num3;
            num2 *= num3;
            vector *= num3;
            // Every corner is shifted by minus the offset, so the offset moves the quad off its
            // pivot; z differs per corner.
            this.vertices = new Vector3[]
            {
                new Vector3(-num - vector.x, -num2 - vector.y, 778f),
                new Vector3(-num - vector.x, num2 - vector.y, 1484f),
                new Vector3(num - vector.x, num2 - vector.y, 598f),
                new Vector3(num - vector.x, -num2 - vector.y, 176f)
            };
            Mesh mesh = new Mesh();
            // These flags keep the runtime mesh out of saved scenes and builds.
            mesh.hideFlags = HideFlags.DontSaveInEditor | HideFlags.DontSaveInBuild;
            mesh.vertices = this.vertices;
            mesh.normals = Game_Fx_FrameImg.Normals;
            mesh.uv = Game_Fx_FrameImg.uvs;
            mesh.triangles = Game_Fx_FrameImg.triangles;
            mesh.RecalculateBounds();
            MeshFilter componentInChildren = base.GetComponentInChildren<MeshFilter>();
            // The old shared mesh is destroyed before the swap, so rebuilding over and over does
            // not pile up orphaned meshes.
            if (componentInChildren.sharedMesh != null)
            {
                UnityEngine.Object.Destroy(componentInChildren.sharedMesh);
            }
            componentInChildren.mesh = mesh;
        }

        public float GetAlpha5()
        {
            return this._alpha;
        }

        public float GetAlphaLevel()
        {
            return this._alpha;
        }

        protected override void SetSortingOrder5(int order)
        {
            // Each of these order overrides sets the same renderer sortingOrder.
            this.meshRenderer.sortingOrder = order;
        }

        protected override void SetRenderOrder(int order)
        {
            this.meshRenderer.sortingOrder = order;
        }

        protected override void SetDrawOrder(int order)
        {
            this.meshRenderer.sortingOrder = order;
        }

        public float GetAlphaValue()
        {
            return this._alpha;
        }

        /// <summary>
        /// The value is kept in _alpha, which the getters return, and the block is reapplied so the
        /// renderer sees the new float.
        /// </summary>
        public void SetHorizontalAlpha(float value)
        {
            this._alpha = value;
            this.propertyBlock.SetFloat("Horizontal", this._alpha);
            this.meshRenderer.SetPropertyBlock(this.propertyBlock);
        }

        /// <summary>
        /// Nothing animates with fewer than two frames, and currentFrame is left as it is.
        /// </summary>
        private void AnimateGridFrame()
        {
            if (this.frameCount < 2)
            {
                return;
            }
            // Elapsed grows only while it is below frameDuration, so it can overshoot by one step.
            // Without looping it then stays put and holds the last frame.
            if (this.elapsed < this.frameDuration)
            {
                this.elapsed += Time.smoothDeltaTime;
            }
            else if (this._isLoop)
            {
                this.elapsed = 0f;
            }
            // Example: 8 frames, duration 1, elapsed 0.5 gives frame 4. The product reaches
            // frameCount when elapsed equals the duration, so the next call gets 0 and frameCount
            // - 1 as bounds.
            int num = (int)((float)this.frameCount * (this.elapsed / this.frameDuration));
            num = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(num, 0, this.frameCount - 1);
            // The block is pushed only when the frame changes.
            if (num == this.currentFrame)
            {
                return;
            }
            this.currentFrame = num;
            // Row-major cell: with 4 columns, frame 4 is row 1, column 0, so the offset is (0,
            // cellHeight).
            int num2 = num / this.columns;
            int num3 = num - this.columns * num2;
            float x = this.cellWidth * (float)num3;
            float y = this.cellHeight * (float)num2;
            // Packs the cell offset and size into one vector.
            this.propertyBlock.SetVector("{0}_{1}:{2}", new Vector4(x, y, this.cellWidth, this.cellHeight));
            this.meshRenderer.SetPropertyBlock(this.propertyBlock);
        }

        public float GetAlphaRatio()
        {
            return this._alpha;
        }

        /// <summary>
        /// Uses the same timing and cell math as AnimateGridFrame and writes the result under a
        /// different property name.
        /// </summary>
        private void AnimateClassMageFrame()
        {
            if (this.frameCount < 2)
            {
                return;
            }
            if (this.elapsed < this.frameDuration)
            {
                this.elapsed += Time.smoothDeltaTime;
            }
            else if (this._isLoop)
            {
                this.elapsed = 0f;
            }
            int num = (int)((float)this.frameCount * (this.elapsed / this.frameDuration));
            num = UnityExtensions.ijjjjijijijijjiiijjjjijijjjjiijjijiijjiiijijiji(num, 0, this.frameCount - 1);
            if (num == this.currentFrame)
            {
                return;
            }
            this.currentFrame = num;
            int num2 = num / this.columns;
            int num3 = num - this.columns * num2;
            float x = this.cellWidth * (float)num3;
            float y = this.cellHeight * (float)num2;
            this.propertyBlock.SetVector("classMage", new Vector4(x, y, this.cellWidth, this.cellHeight));
            this.meshRenderer.SetPropertyBlock(this.propertyBlock);
        }

        protected override void SetLayerOrder(int order)
        {
            this.meshRenderer.sortingOrder = order;
        }

        /// <summary>
        /// Same pattern as SetHorizontalAlpha under another property name. Values set under other
        /// names stay in the shared block.
        /// </summary>
        public void SetItemAlpha(float value)
        {
            this._alpha = value;
            this.propertyBlock.SetFloat("getItem", this._alpha);
            this.meshRenderer.SetPropertyBlock(this.propertyBlock);
        }

        private void CacheRenderer4()
        {
            // Takes the first MeshRenderer found in this object or its children.
            this.meshRenderer = base.GetComponentInChildren<MeshRenderer>();
        }

        public void SetPatternAlpha(float value)
        {
            this._alpha = value;
            this.propertyBlock.SetFloat("{0}_{1}", this._alpha);
            this.meshRenderer.SetPropertyBlock(this.propertyBlock);
        }

        private void CacheFrameRenderer()
        {
            // Fills meshRenderer in the same way as CacheRenderer4.
            this.meshRenderer = base.GetComponentInChildren<MeshRenderer>();
        }

        /// <summary>
        /// Shares _alpha with the other alpha setters, so the last call decides what the getters
        /// return.
        /// </summary>
        public void SetIconAlpha(float value)
        {
            this._alpha = value;
            this.propertyBlock.SetFloat("ic/Effect_eq_icon_nb", this._alpha);
            this.meshRenderer.SetPropertyBlock(this.propertyBlock);
        }
    }
}
