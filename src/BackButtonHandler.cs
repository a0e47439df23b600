/*
 * Lets releasing the Escape key submit the assigned button, but only while no tutorial is active
 * and the button is active in the hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class BackButtonHandler : MonoBehaviour
{
    public Button button;

    void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape) &&
            TutorialSystem.Instance.GetActiveTutorialIdx() < 0 &&
            button != null &&
            button.gameObject.activeInHierarchy)
        {
            ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.submitHandler);
        }
    }
}
