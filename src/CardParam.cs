/*
 * Plain data component attached to a card object: it holds the card's master id, data id,
 * attribute number, skill JSON, cost and final-evolution flag, and other code sets and reads them
 * through the matching properties without any checks.
 */
using UnityEngine;
using Boomlagoon.JSON;

public class CardParam : MonoBehaviour {
    string cardMstId;
    string cardDataId;
    int attribute;
    /// <summary>
    /// Held as the parsed JSON object itself, so it can be read later without parsing again.
    /// </summary>
    JSONObject skillData;
    int cardCost;
    bool isFinalEvol;

    public string CardMstId {
        get{ return this.cardMstId; }
        set{ this.cardMstId = value; }
    }

    public string CardDataId {
        get{ return this.cardDataId; }
        set{ this.cardDataId = value; }
    }

    public int Attribute {
        get{ return this.attribute; }
        set{ this.attribute = value; }
    }

    public JSONObject SkillData {
        get{ return this.skillData; }
        set{ this.skillData = value; }
    }

    public int CardCost {
        get{ return this.cardCost; }
        set{ this.cardCost = value; }
    }

    public bool IsFinalEvol {
        get{ return this.isFinalEvol; }
        set{ this.isFinalEvol = value; }
    }
}
