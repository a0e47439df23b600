using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button showing an on or off state through its children named "On" and "Off"; a tap flips the state.
/// </summary>
public class ToggleButton : MonoBehaviour
{
	public bool m_Toggled = false;

	void Start()
	{
		GetComponent<Button>().onClick.AddListener(() => SetToggled(!m_Toggled));
	}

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
