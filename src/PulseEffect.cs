using UnityEngine;

/// <summary>
/// Replays the EasyTween open/close animation every duration seconds for as long as the object
/// exists, starting on the first frame.
/// </summary>
public class PulseEffect : MonoBehaviour
{
	public float duration = 2.4f;

	// Start is called before the first frame update
	void Start()
    {
		GetComponent<EasyTween>().OpenCloseObjectAnimation();

		// Invoke schedules a single call by method name, so each tick must reschedule itself to
		// keep the loop going.
		Invoke ("_tick", duration);
	}

	void _tick ()
	{
		GetComponent<EasyTween>().OpenCloseObjectAnimation();

		Invoke ("_tick", duration);
	}
}
