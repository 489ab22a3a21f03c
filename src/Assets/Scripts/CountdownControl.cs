/*
 * Shows a numeric countdown over a radial-fill overlay. CreateObj makes a host object under a
 * parent, adds this component and builds the visual from a Resources prefab. The caller then
 * drives the countdown by calling CoundownUpdate with a fill step.
 */
using UnityEngine;
using UnityEngine.UI;

public class CountdownControl : MonoBehaviour
{
    ISunText titleText;

    Image overlayImage;

    int _timeCount;

    public static CountdownControl CreateObj(string name, Transform parentTrf, int timeCount)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parentTrf);

        CountdownControl _countdownControl = go.AddComponent<CountdownControl>();
        _countdownControl.CreatePrefab(timeCount);

        return _countdownControl;
    }

    void CreatePrefab(int timeCount)
    {
        GameObject prefGO = (GameObject)Instantiate(Resources.Load("Prefabs/Tasks/Common/prefCountDown"));
        prefGO.transform.SetParent(transform);
        prefGO.transform.localPosition = Vector3.zero;

        // Lets this prefab's canvas sort independently of its parent canvases.
        prefGO.GetComponent<Canvas>().overrideSorting = true;

        Transform overlayTransform = prefGO.transform.Find("overlay");
        overlayImage = overlayTransform.GetComponent<Image>();

        Vector2 overlaySize = overlayImage.rectTransform.sizeDelta;

        _timeCount = timeCount;

        titleText = UTextCreate.CreateUiTextGO(prefGO, "titleText");
        titleText.TextContainerSize = new Vector2(overlaySize.x * 0.9f, overlaySize.y * 0.12f);
        titleText.verticalOverflow = VerticalWrapMode.Overflow; 
        titleText.FontSize(45);

        titleText.color = Color.black;
        titleText.text = timeCount.ToString();
        // The negative z places the text in front of the overlay.
        titleText.transf.localPosition = new Vector3(0, 0, -CyvibexController.padding / 5);
        prefGO.transform.localScale = Vector3.one * 1.8f;
    }

    public void CoundownUpdate(float timeStep)
    {
        // Image.fillAmount is clamped to 0..1, so additions settle at exactly 1. Example: with
        // timeStep 0.25, the reset call leaves 0.25, three more calls reach 1, and the next call
        // decrements the count.
        if (overlayImage.fillAmount == 1)
        {
            overlayImage.fillAmount = 0;

            _timeCount--;
            titleText.text = _timeCount.ToString();           
        }

        overlayImage.fillAmount += timeStep;

    }
}
