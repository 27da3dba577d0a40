// Stand-ins for the TypefaceAnimator text effect and the ApplicationChrome status-bar plug-in.
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Play moves progress from 0 to 1 over duration seconds, raising onStart, then onComplete.
/// </summary>
public class TypefaceAnimator : MonoBehaviour
{
	public float duration = 1f;

	public float progress;

	public UnityEvent onStart = new UnityEvent();

	public UnityEvent onComplete = new UnityEvent();

	public bool isPlaying { get; private set; }

	public void Play()
	{
		progress = 0f;
		isPlaying = true;
		onStart.Invoke();
	}

	private void Update()
	{
		if (!isPlaying)
		{
			return;
		}
		progress = duration > 0f && progress < 1f ? Mathf.Min(1f, progress + Time.deltaTime / duration) : 1f;
		if (progress >= 1f)
		{
			isPlaying = false;
			onComplete.Invoke();
		}
	}
}

public static class ApplicationChrome
{
	public enum States
	{
		Unknown,
		Visible,
	}

	public static States statusBarState = States.Unknown;
}
