/*
 * Holds the data for one solo attack: a message, a uid, the attacking side, a vanguard flag, a
 * position number and the attacked users as JSON objects, each behind a plain get/set property.
 */
using UnityEngine;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class SoloAttackParam
{
    protected string acMessage;

    public string AcMessage
    {
        get
        {
            return acMessage;
        }
        set
        {
            acMessage = value;
        }
    }

    protected string uid;

    public string Uid
    {
        get
        {
            return uid;
        }
        set
        {
            uid = value;
        }
    }

    protected string attackSide;

    public string AttackSide
    {
        get
        {
            return attackSide;
        }
        set
        {
            attackSide = value;
        }
    }

    protected bool isVanguard;

    public bool IsVanguard
    {
        get
        {
            return isVanguard;
        }
        set
        {
            isVanguard = value;
        }
    }

    /// <summary>
    /// No range is checked, so any int is stored as given.
    /// </summary>
    protected int positionNum;

    public int PositionNum
    {
        get
        {
            return positionNum;
        }
        set
        {
            positionNum = value;
        }
    }

    /// <summary>
    /// The property stores and returns this same list object without copying it, and it stays null
    /// until assigned.
    /// </summary>
    protected List<JSONObject> attackedUserList;

    public List<JSONObject> AttackedUserList
    {
        get
        {
            return attackedUserList;
        }
        set
        {
            attackedUserList = value;
        }
    }
}
