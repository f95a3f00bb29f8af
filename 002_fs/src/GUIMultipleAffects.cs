/*
 * Switches lists of NGUI widgets on or off, and also recolors them, changes their alpha, or
 * enables and disables their buttons. It runs on an NGUI click or from the "Execute" context menu.
 * AffectThings runs each enabled effect in a fixed order: open/close, then button state, then
 * color, then opacity. Each effect handles its activation list first and its deactivation list
 * second. When m_useCommonList is set, the color, opacity and button effects use the open/close
 * lists and ignore their own lists. Null arrays and null entries are skipped everywhere.
 */
using UnityEngine;

namespace fs
{
[System.Serializable]
public class GUIMultipleAffects : MonoBehaviour
{
	/// <summary>
	/// Each of these flags turns one effect in AffectThings on or off; m_openClose is the only one
	/// on by default.
	/// </summary>
	public bool m_color;
	public bool m_opacity;
	public bool m_button;
	public string m_name = "Multiple affection";
	public bool m_reactOnClick = true;
	/// <summary>
	/// When true, the six per-effect lists below are ignored and m_activationList and
	/// m_deactivationList drive every effect.
	/// </summary>
	public bool m_useCommonList = true;
	/// <summary>
	/// Passed as the third argument to NGUITools.SetActive when opening; closing does not pass it.
	/// </summary>
	public bool m_openCompatibilityMode = true;
	public bool m_openClose = true;
	
	public UIWidget[] m_activationList = new UIWidget[0];
	public UIWidget[] m_deactivationList = new UIWidget[0];
	public UIWidget[] m_colorActivationList = new UIWidget[0];
	public UIWidget[] m_colorDeactivationList = new UIWidget[0];
	public UIWidget[] m_opacityActivationList = new UIWidget[0];
	public UIWidget[] m_opacityDeactivationList = new UIWidget[0];
	public UIWidget[] m_buttonActivationList = new UIWidget[0];
	public UIWidget[] m_buttonDeactivationList = new UIWidget[0];
	
	public Color m_activationColor = Color.white;
	public Color m_deactivationColor = Color.white;
	/// <summary>
	/// Written directly to UIWidget.alpha, so 0 means fully transparent and 1 fully opaque.
	/// </summary>
	[Range(0,1)]
	public float m_activationOpacity = 1;
	[Range(0,1)]
	public float m_deactivationOpacity = 1;
	
#region MonoBehaviour functions

	/// <summary>
	/// Called by NGUI's click event. When m_reactOnClick is false, the component acts only when
	/// AffectThings is called from code or from the context menu.
	/// </summary>
	private void OnClick(){
		if(m_reactOnClick){
			AffectThings();
		}
	}

#endregion
	
	/// <summary>
	/// Open/close runs first, so widgets activated by this call get their color, alpha and button
	/// state in the same call.
	/// </summary>
	[UnityEngine.ContextMenu("Execute")]
	public void AffectThings(){
		if(m_openClose)	
			ApplyOpenClose();
		if(m_button)
			ApplyCollider();
		if(m_color)
			ApplyColor();
		if(m_opacity)
			ApplyOpacity();		
	}
	
	public void ApplyOpenClose(){
		MultipleOpen();
		MultipleClose();
	}

	public void MultipleOpen(){
		if(m_activationList == null) return;
		for(int j = 0; j < m_activationList.Length; j++){
			if(m_activationList[j] == null) continue;
			NGUITools.SetActive(m_activationList[j].gameObject, true, m_openCompatibilityMode);
		}
	}

	public void MultipleClose(){
		if(m_deactivationList == null) return;
		for(int j = 0; j < m_deactivationList.Length; j++){
			if(m_deactivationList[j] == null) continue;
			// Only objects that are themselves active get deactivated, so hidden entries cause no
			// extra SetActive call.
			if(m_deactivationList[j].gameObject.activeSelf)
				NGUITools.SetActive(m_deactivationList[j].gameObject, false);
		}
	}

	public void ApplyOpacity(){
		ApplyOpacityActivation();
		ApplyOpacityDeactivation();
	}
	
	public void ApplyOpacityActivation(){ 
		ChangeOpacity(m_useCommonList?m_activationList:m_opacityActivationList, m_activationOpacity); 
	}
			
	public void ApplyOpacityDeactivation(){ 
		ChangeOpacity(m_useCommonList?m_deactivationList:m_opacityDeactivationList, m_deactivationOpacity); 
	}
		
	public void ApplyColor(){
		ApplyColorActivation();
		ApplyColorDeactivation();
	}

    public void ApplyColorActivation()
    {
        ChangeColor(m_useCommonList ? m_activationList : m_colorActivationList, m_activationColor);
    }

    public void ApplyColorDeactivation()
    {
        ChangeColor(m_useCommonList ? m_deactivationList : m_colorDeactivationList, m_deactivationColor);
    }

	public void ApplyCollider(){
        ApplyColliderActivation();
        ApplyColliderDeactivation();
	}

	public void ApplyColliderActivation(){
		ChangeButtonState(m_useCommonList?m_activationList:m_buttonActivationList, true);
	}

	public void ApplyColliderDeactivation(){
		ChangeButtonState(m_useCommonList?m_deactivationList:m_buttonDeactivationList, false);
	}
	
	private void ChangeOpacity(UIWidget[] list, float opacity){
		if(list == null || list.Length == 0) return;
		for(int j = 0; j < list.Length; j++){
			if(list[j] != null) list[j].alpha = opacity;
		}
	}
		
	private void ChangeColor(UIWidget[] list, Color color){
		if(list == null || list.Length == 0) return;
		for(int j = 0; j < list.Length; j++){
			if(list[j] != null) list[j].color = color;
		}
	}
		
	/// <summary>
	/// With setOn true, enables the widget's UIButton and Collider; with false, disables both. A
	/// widget with neither is left alone, and the collider is written only when its state differs.
	/// </summary>
	private void ChangeButtonState(UIWidget[] list, bool setOn){
		if(list == null || list.Length == 0) return;
		for(int j = 0; j < list.Length; j++){
			var obj = list[j];
			if(obj == null) continue;
			var uiButton = obj.GetComponent<UIButton>();
			if(uiButton != null)
				uiButton.isEnabled = setOn;
			if(obj.GetComponent<Collider>() != null && obj.GetComponent<Collider>().enabled != setOn)
				obj.GetComponent<Collider>().enabled = setOn;
		}
	}
}
}
