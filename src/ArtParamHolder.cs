/*
 * Holds an art's master id, name and guild-used flag on a GameObject. Each property just reads or
 * writes its backing field with no checks, so other components set and read these values directly.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class ArtParamHolder : MonoBehaviour{
    private string artMstId;
    private string artName;
    private bool isGuildAlreadyUsed;
    private JSONObject artData;

    public string ArtMstId{
        get{
            return artMstId;
        }
        set{
            artMstId = value;
        }
    }

    public string ArtName{
        get{
            return artName;
        }
        set{
            artName = value;
        }
    }

    public bool IsGuildAlreadyUsed{
        get{
            return isGuildAlreadyUsed;
        }
        set{
            isGuildAlreadyUsed = value;
        }
    }
}
