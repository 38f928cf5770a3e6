/*
 * Turns a count of seconds into minutes and zero-padded seconds.
 */
using UnityEngine;

public class TimeFormatter : MonoBehaviour {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public string formatTime(int seconds) 
    {
        // Integer division already floors, so 125 gives 2 and 5, formatted as 2:05.
        int displayedMinutes = (int)Mathf.Floor(seconds / 60);
        int displayedSeconds = (int)Mathf.Floor(seconds % 60);

        string formattedTime = string.Format("{0:0}:{1:00}",
                                            displayedMinutes,
                                            displayedSeconds);

        return formattedTime;
    } 
}
