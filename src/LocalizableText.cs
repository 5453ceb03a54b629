using Elbevan.Zion;
using UnityEngine.UI;
using UnityEngine;

public class LocalizableText : Text
{
    /// the render queue of bitmap font rendering material. Should be
    /// greater than 2000 to ensure being in front of 3D renderers
	private int renderQueue = 3000;

	/// <summary>
	/// Takes effect only if called before Start, which is where the material is fetched with this
	/// queue value.
	/// </summary>
	public void alterMaterialRenderQueue(int newRenderQueue){
		renderQueue = newRenderQueue;
	}

	protected override void Start()
    {
        base.Start();
        font     = ZionSingleton<Elbevan.Zion.StringsManager>.Instance.GetFont();
		material = ZionSingleton<Elbevan.Zion.StringsManager>.Instance.GetFontMaterial(renderQueue);
    }

    private void Update() {

    }
}
