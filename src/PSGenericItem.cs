/*
 * A debug-menu item drawn with IMGUI, where RenderItem controls whether it draws. The back button
 * hides the item and turns the main debug menu back on. GUILayout calls only work during an OnGUI
 * pass.
 */
using UnityEngine;

public class PSGenericItem : MonoBehaviour
{

	public bool RenderItem;

	public virtual void CreateLayout()
	{
		 if (MainDebugMenu.DisableAllDebug) {
				RenderItem = false;
		 }

		 DrawBackButton();
	}

	public void Awake()
	{
		RenderItem = true;
	}

	public void DrawBackButton()
	{
		if (!RenderItem)
		{
			return;
		}
		GUILayout.BeginHorizontal();
		if (GUILayout.Button("On Back Pressed", GUILayout.Width(400), GUILayout.Height(50)))
		{
			RenderItem = false;
			MainDebugMenu.RenderMain = true;
		}
		GUILayout.EndHorizontal();
	}
}
