/*
 * Plays a sound whenever this GameObject is enabled, picking BGM, SE or voice by the inspector-set
 * type and resolving name through SoundMapper. The loop setting only affects BGM and prior only
 * affects SE.
 */
using UnityEngine;
using Gemini;

public class SoloSoundConductor : MonoBehaviour {

    public enum SoundType { BGM, SE, VOICE }

    public SoundType type;
    public string name;
    public bool loop;
    public bool prior;

	public void OnEnable()
	{
		switch(type)
		{
			case SoundType.BGM:
				SoundManager.Instance.PlayBGM(SoundMapper.Solve(name), loop);
				break;
			case SoundType.SE:
				if(prior)
				{
					SoundManager.Instance.PlayPriorSE(SoundMapper.Solve(name));
				}
				else
				{
					SoundManager.Instance.PlaySE(SoundMapper.Solve(name));
				}
				break;
			case SoundType.VOICE:
				SoundManager.Instance.PlayVoice(SoundMapper.Solve(name));
				break;
		}
	}

}
