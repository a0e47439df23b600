using UnityEngine;

/// <summary>
/// A button showing an on or off state through its children named "On" and "Off".
/// </summary>
public class ToggleButton : MonoBehaviour
{
	public bool m_Toggled = false;

	public void SetToggled(bool toggled)
	{
		m_Toggled = toggled;

		Transform on = transform.FindChild("On");
		Transform off = transform.FindChild("Off");
		if (on != null)
		{
			on.gameObject.SetActive(toggled);
		}
		if (off != null)
		{
			off.gameObject.SetActive(!toggled);
		}
	}
}
