using System;
using UnityEngine;

/// <summary>
/// Watches the screen's size: when the device turns (or the window is resized) the screen sizes are taken again
/// and the subscribers told.
/// </summary>
public class OrientationHandler : MonoBehaviour
{
	public bool isEnable = true;

	int lastWidth;
	int lastHeight;
	Action OnChangeOrient;

	void Start()
	{
		lastWidth = Screen.width;
		lastHeight = Screen.height;
	}

	void Update()
	{
		if (!isEnable)
		{
			return;
		}
		if (Screen.width != lastWidth || Screen.height != lastHeight)
		{
			ResizeOnOrient();
		}
	}

	public void ResizeOnOrient()
	{
		lastWidth = Screen.width;
		lastHeight = Screen.height;
		if (CyvibexController.mainCamera != null)
		{
			CyvibexController.InitSafeArea();
		}
		if (OnChangeOrient != null)
		{
			OnChangeOrient();
		}
	}

	public void SubscribeOnChangeOrient(Action callback)
	{
		OnChangeOrient -= callback;
		OnChangeOrient += callback;
	}

	public void UnSubscribeOnChangeOrient(Action callback)
	{
		OnChangeOrient -= callback;
	}
}
