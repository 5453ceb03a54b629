/*
 * Drives a skybox built from six face objects per eye, texturing each face with a rectangle cut
 * from an atlas texture by setting the material's texture offset and scale. Three atlas layouts
 * are handled: a 4×4 grid holding both eyes in one texture, a 3×2 grid per eye, and a 6×1 strip
 * per eye. FadeToCubemap cross-fades by writing the incoming atlas into whichever of two shader
 * texture slots is not showing, then tweening the shader's _Blend float on all twelve faces. The
 * transitioned flag records which slot is showing, so flag and blend stay in step only while fades
 * go through that method.
 */
using DG.Tweening;
using UnityEngine;

namespace Elbevan.Zion
{
    public class CubemapSky : MonoBehaviour
    {
        /// <summary>
        /// Each face must carry a Renderer, because every update calls
        /// GetComponent&lt;Renderer&gt;() on it without a null check.
        /// </summary>
        [Header("Left Eye Objects")]
        public GameObject leftFront;
        public GameObject leftBack;
        public GameObject leftLeft;
        public GameObject leftRight;
        public GameObject leftTop;
        public GameObject leftBottom;

        [Header("Right Eye Objects")]
        public GameObject rightFront;
        public GameObject rightBack;
        public GameObject rightLeft;
        public GameObject rightRight;
        public GameObject rightTop;
        public GameObject rightBottom;

        /// <summary>
        /// singleCube is the 4×4 atlas that Start applies and Default fades back to.
        /// </summary>
        [Header("Textures")]
        public Texture leftCube;
        public Texture rightCube;
        public Texture singleCube;

        /// <summary>
        /// False while _MainTex holds the visible atlas and true after a fade has moved the view to
        /// _Texture2; it flips once per FadeToCubemap call.
        /// </summary>
        private bool transitioned = false;

        private void Start()
        {
            // Unity's Object bool conversion is false for unassigned or destroyed objects, so with
            // no singleCube the faces keep whatever their materials already hold.
            if (singleCube)
            {
                UpdateCubemapsSingle(singleCube);
            }
        }

        private void Update()
        {

        }

        /// <summary>
        /// Maps the single 4×4 atlas, whose cells are 0.25 wide and high, onto both eyes through
        /// the named texture slot. Left-eye faces use the rows at v 0.25 and 0.75, and right-eye
        /// faces use the rows at v 0.25 and 0.5; the row at v 0 is not sampled. An eye is skipped
        /// entirely unless all six of its faces are assigned.
        /// </summary>
        public void UpdateCubemapsSingle(Texture cubeMap, string textureName = "_MainTex")
        {
            if (leftFront && leftBack && leftLeft && leftRight && leftTop && leftBottom)
            {

                // Offset (0.25, 0.25) with scale (0.25, 0.25) samples u and v from 0.25 to 0.5,
                // which is the second cell of the second row.
                SetTextureProperties(leftFront.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.25f, 0.25f), new Vector2(0.25f, 0.25f));
                SetTextureProperties(leftBack.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.0f, 0.25f), new Vector2(0.25f, 0.25f));
                SetTextureProperties(leftLeft.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.0f, 0.75f), new Vector2(0.25f, 0.25f));
                SetTextureProperties(leftRight.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.25f, 0.75f), new Vector2(0.25f, 0.25f));
                SetTextureProperties(leftTop.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.5f, 0.75f), new Vector2(0.25f, 0.25f));
                SetTextureProperties(leftBottom.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.75f, 0.75f), new Vector2(0.25f, 0.25f));

            }

            // The right eye shares the v 0.25 row with the left eye, taking its third and fourth
            // cells for back and front.
            if (rightFront && rightBack && rightLeft && rightRight && rightTop && rightBottom)
            {

                SetTextureProperties(rightFront.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.75f, 0.25f), new Vector2(0.25f, 0.25f));
                SetTextureProperties(rightBack.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.5f, 0.25f), new Vector2(0.25f, 0.25f));
                SetTextureProperties(rightLeft.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.0f, 0.5f), new Vector2(0.25f, 0.25f));
                SetTextureProperties(rightRight.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.25f, 0.5f), new Vector2(0.25f, 0.25f));
                SetTextureProperties(rightTop.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.5f, 0.5f), new Vector2(0.25f, 0.25f));
                SetTextureProperties(rightBottom.GetComponent<Renderer>().material, textureName, cubeMap,
                    new Vector2(0.75f, 0.5f), new Vector2(0.25f, 0.25f));


            }
        }

        /// <summary>
        /// Alternates slots on every call. The first call writes _Texture2 and tweens _Blend from 0
        /// to 1; the next call writes _MainTex and tweens from 1 to 0, and so on.
        /// </summary>
        public void FadeToCubemap(Texture cubeMap, float time = 1f)
        {
            // A fade still running is completed first, so the slot written below is fully hidden
            // and only one tween writes _Blend.
            DOTween.Complete(this);

            // When true, _Blend rests at 1 and _MainTex is the hidden slot, so the new atlas goes
            // there and the tween runs back to 0.
            if (transitioned)
            {
                UpdateCubemapsSingle(cubeMap);
                // The tween needs all twelve faces because SetBlendValues touches each one
                // unchecked. The textures above are still written for any eye that is complete on
                // its own.
                if (leftFront && leftBack && leftLeft && leftRight && leftTop && leftBottom && rightFront && rightBack && rightLeft && rightRight && rightTop && rightBottom)
                {
                    // SetId(this) tags the tween, so DOTween.Complete(this) at the start of the
                    // next call can find it and finish it.
                    DOTween.To(SetBlendValues, 1f, 0f, time).SetId(this);
                }
            }
            else
            {
                UpdateCubemapsSingle(cubeMap, "_Texture2");
                if (leftFront && leftBack && leftLeft && leftRight && leftTop && leftBottom && rightFront && rightBack && rightLeft && rightRight && rightTop && rightBottom)
                {
                    DOTween.To(SetBlendValues, 0f, 1f, time).SetId(this);
                }
            }

            // The flag flips even when no tween was started because some faces were missing.
            transitioned = !transitioned;
        }

        /// <summary>
        /// Returns to singleCube with a zero-length fade, which still writes into the alternate
        /// slot and flips transitioned.
        /// </summary>
        public void Default()
        {
            FadeToCubemap(singleCube, 0.0f);
        }

        /// <summary>
        /// Maps per-eye atlases laid out as three columns by two rows, with cells 1/3 wide and 1/2
        /// high. Bottom, back and front run along v 0, and left, right and top along v 0.5. Both
        /// eyes use the same offsets and differ only in texture. This writes the material's main
        /// texture, not _Texture2, and leaves _Blend untouched.
        /// </summary>
        public void UpdateCubemapsStacked(Texture leftCube, Texture rightCube)
        {
            if (leftFront && leftBack && leftLeft && leftRight && leftTop && leftBottom)
            {
                leftFront.GetComponent<Renderer>().material.mainTexture = leftCube;
                // Offset (0.6666667, 0) with scale (0.33333334, 0.5) covers u from 2/3 to 1 and v
                // from 0 to 0.5, which is the third column of the lower row.
                leftFront.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.6666667f, 0.0f);
                leftFront.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);

                leftBack.GetComponent<Renderer>().material.mainTexture = leftCube;
                leftBack.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.33333334f, 0.0f);
                leftBack.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);

                leftLeft.GetComponent<Renderer>().material.mainTexture = leftCube;
                leftLeft.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.0f, 0.5f);
                leftLeft.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);

                leftRight.GetComponent<Renderer>().material.mainTexture = leftCube;
                leftRight.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.33333334f, 0.5f);
                leftRight.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);

                leftTop.GetComponent<Renderer>().material.mainTexture = leftCube;
                leftTop.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.6666667f, 0.5f);
                leftTop.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);

                leftBottom.GetComponent<Renderer>().material.mainTexture = leftCube;
                leftBottom.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.0f, 0.0f);
                leftBottom.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);
            }

            if (rightFront && rightBack && rightLeft && rightRight && rightTop && rightBottom)
            {
                rightFront.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightFront.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.6666667f, 0.0f);
                rightFront.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);

                rightBack.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightBack.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.33333334f, 0.0f);
                rightBack.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);

                rightLeft.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightLeft.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.0f, 0.5f);
                rightLeft.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);

                rightRight.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightRight.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.33333334f, 0.5f);
                rightRight.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);

                rightTop.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightTop.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.6666667f, 0.5f);
                rightTop.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);

                rightBottom.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightBottom.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.0f, 0.0f);
                rightBottom.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.33333334f, 0.5f);
            }
        }

        /// <summary>
        /// Maps per-eye atlases laid out as one row of six equal strips, each 1/6 wide and full
        /// height, ordered left, right, top, bottom, back, front from u 0 upward.
        /// </summary>
        public void UpdateCubemapsLinear(Texture leftCube, Texture rightCube)
        {
            if (leftFront && leftBack && leftLeft && leftRight && leftTop && leftBottom)
            {
                leftFront.GetComponent<Renderer>().material.mainTexture = leftCube;
                // Front is the last strip, covering u from 5/6 (0.8333333) to 1.
                leftFront.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.8333333f, 0.0f);
                leftFront.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);

                leftBack.GetComponent<Renderer>().material.mainTexture = leftCube;
                leftBack.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.6666667f, 0.0f);
                leftBack.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);

                leftLeft.GetComponent<Renderer>().material.mainTexture = leftCube;
                leftLeft.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.0f, 0.0f);
                leftLeft.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);

                leftRight.GetComponent<Renderer>().material.mainTexture = leftCube;
                leftRight.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.16666667f, 0.0f);
                leftRight.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);

                leftTop.GetComponent<Renderer>().material.mainTexture = leftCube;
                leftTop.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.33333334f, 0.0f);
                leftTop.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);

                leftBottom.GetComponent<Renderer>().material.mainTexture = leftCube;
                leftBottom.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.5f, 0.0f);
                leftBottom.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);
            }

            if (rightFront && rightBack && rightLeft && rightRight && rightTop && rightBottom)
            {
                rightFront.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightFront.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.8333333f, 0.0f);
                rightFront.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);

                rightBack.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightBack.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.6666667f, 0.0f);
                rightBack.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);

                rightLeft.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightLeft.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.0f, 0.0f);
                rightLeft.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);

                rightRight.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightRight.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.16666667f, 0.0f);
                rightRight.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);

                rightTop.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightTop.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.33333334f, 0.0f);
                rightTop.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);

                rightBottom.GetComponent<Renderer>().material.mainTexture = rightCube;
                rightBottom.GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.5f, 0.0f);
                rightBottom.GetComponent<Renderer>().material.mainTextureScale = new Vector2(0.16666667f, 1f);
            }
        }

        /// <summary>
        /// Texture, offset and scale are all set on the same named property, so the rectangle
        /// applies to that slot only; the material's other slots keep their own offset and scale.
        /// </summary>
        private void SetTextureProperties(Material targetMaterial, string textureName, Texture tex,
            Vector2 offset, Vector2 scale)
        {
            targetMaterial.SetTexture(textureName, tex);
            targetMaterial.SetTextureOffset(textureName, offset);
            targetMaterial.SetTextureScale(textureName, scale);
        }

        /// <summary>
        /// The tween calls this every frame with the interpolated value. Renderer.material gives
        /// each renderer its own material instance, so setting _Blend here does not alter a shared
        /// material asset.
        /// </summary>
        private void SetBlendValues(float value)
        {
            leftFront.GetComponent<Renderer>().material.SetFloat("_Blend", value);
            leftBack.GetComponent<Renderer>().material.SetFloat("_Blend", value);
            leftLeft.GetComponent<Renderer>().material.SetFloat("_Blend", value);
            leftRight.GetComponent<Renderer>().material.SetFloat("_Blend", value);
            leftTop.GetComponent<Renderer>().material.SetFloat("_Blend", value);
            leftBottom.GetComponent<Renderer>().material.SetFloat("_Blend", value);

            rightFront.GetComponent<Renderer>().material.SetFloat("_Blend", value);
            rightBack.GetComponent<Renderer>().material.SetFloat("_Blend", value);
            rightLeft.GetComponent<Renderer>().material.SetFloat("_Blend", value);
            rightRight.GetComponent<Renderer>().material.SetFloat("_Blend", value);
            rightTop.GetComponent<Renderer>().material.SetFloat("_Blend", value);
            rightBottom.GetComponent<Renderer>().material.SetFloat("_Blend", value);
        }

    }
}
