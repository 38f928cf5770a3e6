/*
 * Tracks which kinds of effect apply (attack, debuff, buff, recovery, kill) as five flags, each
 * behind a plain get/set property, with AllReset clearing them in bulk.
 */
using UnityEngine;

public class SoloEffectList
{
    protected bool isAttacked;

    public bool IsAttacked
    {
        get
        {
            return isAttacked;
        }
        set
        {
            isAttacked = value;
        }
    }

    protected bool isDebuffed;

    public bool IsDebuffed
    {
        get
        {
            return isDebuffed;
        }
        set
        {
            isDebuffed = value;
        }
    }

    protected bool isBuffed;

    public bool IsBuffed
    {
        get
        {
            return isBuffed;
        }
        set
        {
            isBuffed = value;
        }
    }

    protected bool isRecovered;

    public bool IsRecovered
    {
        get
        {
            return isRecovered;
        }
        set
        {
            isRecovered = value;
        }
    }

    /// <summary>
    /// Unlike the other four flags, AllReset does not clear this one, so only direct assignment
    /// resets it.
    /// </summary>
    protected bool isKill;

    public bool IsKill
    {
        get
        {
            return isKill;
        }
        set
        {
            isKill = value;
        }
    }

    /// <summary>
    /// Sets four flags to false; a true isKill keeps its value across the reset.
    /// </summary>
    public void AllReset()
    {
        isAttacked = false;
        isBuffed = false;
        isDebuffed = false;
        isRecovered = false;
    }
}
