/*
 * Keeps each side's front-row and back-row members as lists of SolParam built from the server's
 * battle JSON, and keeps the scene's fighter objects in step when members change. Initialize fills
 * the lists once by splitting members on party_sequence and sorting them by member_rank.
 * VanguardUpdate first calls checkVanguardDef, which re-sorts the new JSON the same way and
 * compares it slot by slot with the stored lists. On a uid mismatch it renames the matching scene
 * child and overwrites the stored SolParam in place. It then refreshes hp, SP and max hp of the
 * front-row entries. The changedSol set is shared across one checkVanguardDef pass so that a
 * swap's renames don't undo each other.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class SetSolderData : MonoBehaviour
{

    /// <summary>
    /// Parent objects whose direct children are named by uid; changeBackSol searches these for
    /// back-row renames, LhsBack for "lhs" and RhsBack for any other side.
    /// </summary>
    public GameObject LhsBack;      // LHSの後列一時格納用
    public GameObject RhsBack;      //RHSの後列一時格納
    /// <summary>
    /// Set in Start from the "GameManager" object; only the rename paths use it, so VanguardUpdate
    /// must not swap members before Start has run.
    /// </summary>
    private Main mainClass;         //MainClass

    /// <summary>
    /// Ctrl中にバグって同じ奴が2人できた時用のデータが必要！
    /// これがないとデバッグできない。
    /// </summary>
    /// 
    public List<SolParam> LHSVangurdList = new List<SolParam>();    //LHSのサーバーから送られる値
    /// <summary>
    /// Front-row lists hold members with party_sequence 1, sorted ascending by MemberRank. Index i
    /// is compared with index i of the freshly sorted server data, and the SolParam objects are
    /// rewritten in place rather than replaced.
    /// </summary>
    public List<SolParam> RHSVangurdList = new List<SolParam>();    //RHSのサーバーから送られる値

    /// <summary>
    /// Back-row lists hold members with party_sequence 2, kept in the same rank order as the
    /// front-row lists.
    /// </summary>
    public List<SolParam> LHSBackList = new List<SolParam>();    //LHSのサーバーから送られる後列
    public List<SolParam> RHSBackList = new List<SolParam>();    //RHSのサーバーから送られる後列
    // Fighter objects already renamed in this update, so a swap doesn't rename one back.
    private HashSet<Transform> changedSol = new HashSet<Transform>();

    void Start ()
    {
        mainClass = GameObject.Find("GameManager").GetComponent<Main>();    //メインクラス取得
    }
    
    void Update ()
    {
    }

    /// <summary>
    /// 起動時のデータ挿入
    /// </summary>
    /// <param name="context"></param>
    public void Initialize(JSONObject context)
    {
        // Only fills the four lists; no scene object is touched here.
        setVanguard(context);         //前列取得
    }

    /// <summary>
    /// 前列取得
    /// </summary>
    /// <param name="context"></param>
    private void setVanguard(JSONObject context)
    {
        // A null context leaves all four lists as they were.
        if (context == null)
        {
            return;
        } //contextの中身がなかったら終了

        // Each value under lhs.guild.member is one member object; the keys are not used here.
        JSONObject lhsVanguard = context.GetObject("lhs").GetObject("guild").GetObject("member");     //lhsの値
        JSONObject rhsVanguard = context.GetObject("rhs").GetObject("guild").GetObject("member");    //rhsの値
        // The members are copied into lists so the loops below can index them.
        List<JSONObject> lhsVanguard2 = new List<JSONObject>();
        List<JSONObject> rhsVanguard2 = new List<JSONObject>();
        //valueにheroが入り、keyの配列の個数の分だけ配列を増やす
        foreach (KeyValuePair<string, JSONValue> pair in lhsVanguard)
        {
            JSONObject hero = pair.Value.Obj; // slot番号が"slot0"->heroが入る
            lhsVanguard2.Add(hero);
        }


        foreach (KeyValuePair<string, JSONValue> pair in rhsVanguard)
        {
            JSONObject hero = pair.Value.Obj; // slot番号が"slot0"->heroが入る
            rhsVanguard2.Add(hero);
        }

        //lhsVanguard2の個数分行列を作る
        for (int i = 0; i < lhsVanguard2.Count; i++)
        {
            // One SolParam is made per member. Numbers arrive as doubles and the int casts drop
            // any fractional part.
            SolParam parameters = new SolParam();
            parameters.Name = lhsVanguard2[i].GetObject("user_data").GetString("name");
            parameters.JobMstId = (int)lhsVanguard2[i].GetObject("user_data").GetNumber("job_mst_id");
            parameters.Uid = (int)lhsVanguard2[i].GetObject("user_data").GetNumber("uid");
            parameters.Hp = (int)lhsVanguard2[i].GetObject("gvg_user_data").GetNumber("hp");
            parameters.HpMax = (int)lhsVanguard2[i].GetObject("gvg_user_data").GetNumber("hp_max");
            parameters.GvgSP = (int)lhsVanguard2[i].GetObject("gvg_user_data").GetNumber("gvg_sp");
            parameters.MemberRank = (int)lhsVanguard2[i].GetObject("gvg_user_data").GetNumber("member_rank");
            parameters.PartySequence = (int)lhsVanguard2[i].GetObject("gvg_user_data").GetNumber("party_sequence");

            // Members whose party_sequence is neither 1 nor 2 are dropped and stored in neither
            // list.
            if (parameters.PartySequence == 1)
            {
                LHSVangurdList.Add(parameters);
            }
            else if (parameters.PartySequence == 2)
            {
                LHSBackList.Add(parameters);
            }
        }

        //rhsVanguard2の個数分行列を作る
        for (int i = 0; i < rhsVanguard2.Count; i++)
        {
            SolParam parameters = new SolParam();
            parameters.Name = rhsVanguard2[i].GetObject("user_data").GetString("name");
            parameters.JobMstId = (int)rhsVanguard2[i].GetObject("user_data").GetNumber("job_mst_id");
            parameters.Uid = (int)rhsVanguard2[i].GetObject("user_data").GetNumber("uid");
            parameters.Hp = (int)rhsVanguard2[i].GetObject("gvg_user_data").GetNumber("hp");
            parameters.HpMax = (int)rhsVanguard2[i].GetObject("gvg_user_data").GetNumber("hp_max");
            parameters.GvgSP = (int)rhsVanguard2[i].GetObject("gvg_user_data").GetNumber("gvg_sp");
            parameters.MemberRank = (int)rhsVanguard2[i].GetObject("gvg_user_data").GetNumber("member_rank");
            parameters.PartySequence = (int)rhsVanguard2[i].GetObject("gvg_user_data").GetNumber("party_sequence");

            if (parameters.PartySequence == 1)
            {
                RHSVangurdList.Add(parameters);
            }
            else if (parameters.PartySequence == 2)
            {
                RHSBackList.Add(parameters);
            }
        }

        // The comparator returns -1 when a's rank is lower, 1 when it is higher and 0 when equal,
        // so the lists ascend by MemberRank; ranks 3,1,2 become 1,2,3. listSort orders the raw
        // JSON the same way, which lets slots be paired by index later.
        LHSVangurdList.Sort((a, b) => (a.MemberRank >= b.MemberRank) ? ((a.MemberRank <= b.MemberRank) ? 0 : 1) : -1);
        LHSBackList.Sort((a, b) => (a.MemberRank >= b.MemberRank) ? ((a.MemberRank <= b.MemberRank) ? 0 : 1) : -1);
        RHSVangurdList.Sort((a, b) => (a.MemberRank >= b.MemberRank) ? ((a.MemberRank <= b.MemberRank) ? 0 : 1) : -1);
        RHSBackList.Sort((a, b) => (a.MemberRank >= b.MemberRank) ? ((a.MemberRank <= b.MemberRank) ? 0 : 1) : -1);
    }
    


    /// <summary>
    /// これメンバー交代来た時に作る
    /// </summary>
    /// <param name="context"></param>
    public void VanguardUpdate(JSONObject context)
    {
        // A null context skips both the swap check and the stat refresh.
        if (context == null)
        {
            return;
        } //contextの中身がなかったら終了

        // checkVanguardDef runs before the refresh loops, so a swapped slot already carries its
        // new uid and picks up its stats below.
        JSONObject lhsVanguard = context.GetObject("lhs").GetObject("guild").GetObject("member");     //lhsの値
        JSONObject rhsVanguard = context.GetObject("rhs").GetObject("guild").GetObject("member");     //rhsの値

        // サーバーからの値と自分の持つ行列を更新
        checkVanguardDef(lhsVanguard, rhsVanguard);

        // サーバー送信値と自分のを参照して値を変更する。
        foreach (KeyValuePair<string, JSONValue> pair in lhsVanguard)
        {
            // A member is matched when its JSON key equals the stored Uid's decimal text; for
            // example key "1024" hits Uid 1024. Keys with no front-row match are ignored, and the
            // back-row lists are not refreshed here.
            JSONObject demoHero = pair.Value.Obj;                               //ソルダーUID:lhsVanungardListの値
            // パーティメンバーだけ取得
            // 行列から該当するソルダーデータを検索して更新
            for (int i = 0; i < LHSVangurdList.Count; i++)
            {
                if (LHSVangurdList[i].Uid.ToString() == pair.Key)
                {
                    // Only hp, gvg_sp and hp_max are refreshed; name, job and rank keep whatever
                    // the last swap wrote.
                    LHSVangurdList[i].Hp = (int)demoHero.GetObject("gvg_user_data").GetNumber("hp");
                    LHSVangurdList[i].GvgSP = (int)demoHero.GetObject("gvg_user_data").GetNumber("gvg_sp");
                    LHSVangurdList[i].HpMax = (int)demoHero.GetObject("gvg_user_data").GetNumber("hp_max"); //10/31added.
                }
            }
        }
        
        // Same uid-keyed refresh for the rhs front row.
        foreach (KeyValuePair<string, JSONValue> pair in rhsVanguard)
        {
            JSONObject demoHero = pair.Value.Obj;                               //ソルダーUID:rhsVanungardListの値
            // パーティメンバーだけ取得
            // 行列から該当するソルダーデータを検索して更新
            for (int i = 0; i < RHSVangurdList.Count; i++)
            {
                if (RHSVangurdList[i].Uid.ToString() == pair.Key)
                {
                    RHSVangurdList[i].Hp = (int)demoHero.GetObject("gvg_user_data").GetNumber("hp");
                    RHSVangurdList[i].GvgSP = (int)demoHero.GetObject("gvg_user_data").GetNumber("gvg_sp");
                    RHSVangurdList[i].HpMax = (int)demoHero.GetObject("gvg_user_data").GetNumber("hp_max");    //10/31added.
                }
            }
        }
    }


    /// <summary>
    /// 誰が交代したか
    /// </summary>
    /// <param name="lhs"></param>
    /// <param name="rhs"></param>
    private void checkVanguardDef(JSONObject lhs, JSONObject rhs)
    {
        // Fresh server members are split into front and back buckets per side, so they can be
        // compared with the four stored lists.
        List<JSONObject> lhsVan = new List<JSONObject>();
        List<JSONObject> rhsVan = new List<JSONObject>();
        List<JSONObject> lhsBack = new List<JSONObject>();
        List<JSONObject> rhsBack = new List<JSONObject>();

        //valueにheroが入り、keyの配列の個数の分だけ配列を増やす
        foreach (KeyValuePair<string, JSONValue> pair in lhs)
        {
            JSONObject hero = pair.Value.Obj; // slot番号が"slot0"->heroが入る
            // Only party_sequence 1 and 2 are kept, matching setVanguard, so the back counts agree.
            if (hero.GetObject("gvg_user_data").GetNumber("party_sequence") == 1)
            {
                lhsVan.Add(hero);
            }
            else if (hero.GetObject("gvg_user_data").GetNumber("party_sequence") == 2)
            {
                lhsBack.Add(hero);
            }
        }

        foreach (KeyValuePair<string, JSONValue> pair in rhs)
        {
            JSONObject hero = pair.Value.Obj; // slot番号が"slot0"->heroが入る
            if (hero.GetObject("gvg_user_data").GetNumber("party_sequence") == 1)
            {
                rhsVan.Add(hero);
            }
            else if (hero.GetObject("gvg_user_data").GetNumber("party_sequence") == 2)
            {
                rhsBack.Add(hero);
            }
        }

        // The buckets are sorted by the same rank rule as the stored lists before any index
        // pairing happens.
        listSort(lhsVan);
        listSort(rhsVan);
        listSort(lhsBack);
        listSort(rhsBack);

        // Slots are paired by index after both sides are sorted by rank. Slots beyond a shorter
        // new list keep their member.
        changedSol.Clear();
        for (int i = 0; i < LHSVangurdList.Count && i < lhsVan.Count; i++)
        {
            // A different uid at the same rank-ordered index means the slot's member changed.
            if (LHSVangurdList[i].Uid != (int)lhsVan[i].GetObject("user_data").GetNumber("uid"))
            {
                // saveData is the list entry itself, so updateParam rewrites that slot's data
                // without reordering the list.
                SolParam saveData = LHSVangurdList[i];
                // The old uid comes first because the scene child is still named by it. The uid
                // and job id come from doubles, and whole numbers print without decimals, so they
                // match names like "1024".
                changeVanSol(LHSVangurdList[i].Uid.ToString(), lhsVan[i].GetObject("user_data").GetNumber("uid").ToString(), "lhs", lhsVan[i].GetObject("user_data").GetNumber("job_mst_id").ToString());
                updateParam(saveData, lhsVan[i]);
            }
        }

        for (int i = 0; i < LHSBackList.Count && i < lhsBack.Count; i++)
        {
            if (LHSBackList[i].Uid != (int)lhsBack[i].GetObject("user_data").GetNumber("uid"))
            {
                SolParam saveData = LHSBackList[i];
                // Back-row swaps pass no job id; only the child's name changes.
                changeBackSol(LHSBackList[i].Uid.ToString(), lhsBack[i].GetObject("user_data").GetNumber("uid").ToString(), "lhs");
                updateParam(saveData, lhsBack[i]);
            }
        }

        for (int i = 0; i < RHSVangurdList.Count && i < rhsVan.Count; i++)
        {
            if (RHSVangurdList[i].Uid != (int)rhsVan[i].GetObject("user_data").GetNumber("uid"))
            {
                SolParam saveData = RHSVangurdList[i];
                changeVanSol(RHSVangurdList[i].Uid.ToString(), rhsVan[i].GetObject("user_data").GetNumber("uid").ToString(), "rhs", rhsVan[i].GetObject("user_data").GetNumber("job_mst_id").ToString());
                updateParam(saveData, rhsVan[i]);
            }
        }

        for (int i = 0; i < RHSBackList.Count && i < rhsBack.Count; i++)
        {
            if (RHSBackList[i].Uid != (int)rhsBack[i].GetObject("user_data").GetNumber("uid"))
            {
                SolParam saveData = RHSBackList[i];
                changeBackSol(RHSBackList[i].Uid.ToString(), rhsBack[i].GetObject("user_data").GetNumber("uid").ToString(), "rhs");
                updateParam(saveData, rhsBack[i]);
            }
        }
    }

    private void listSort(List<JSONObject> list)
    {
        // Applies the same ascending comparator as the stored lists, reading member_rank from each
        // member's gvg_user_data.
        list.Sort((a, b) => (a.GetObject("gvg_user_data").GetNumber("member_rank") >= b.GetObject("gvg_user_data").GetNumber("member_rank")) ? ((a.GetObject("gvg_user_data").GetNumber("member_rank") <= b.GetObject("gvg_user_data").GetNumber("member_rank")) ? 0 : 1) : -1);
    }

    /// <summary>
    /// Overwrites every field of the given SolParam from the JSON member; the caller's reference
    /// stays valid and now describes the new member.
    /// </summary>
    private void updateParam(SolParam _data, JSONObject new_param)
    {
        _data.Name = new_param.GetObject("user_data").GetString("name");
        _data.JobMstId = (int)new_param.GetObject("user_data").GetNumber("job_mst_id");
        _data.Uid = (int)new_param.GetObject("user_data").GetNumber("uid");
        _data.Hp = (int)new_param.GetObject("gvg_user_data").GetNumber("hp");
        _data.HpMax = (int)new_param.GetObject("gvg_user_data").GetNumber("hp_max");
        _data.GvgSP = (int)new_param.GetObject("gvg_user_data").GetNumber("gvg_sp");
        _data.MemberRank = (int)new_param.GetObject("gvg_user_data").GetNumber("member_rank");
        _data.PartySequence = (int)new_param.GetObject("gvg_user_data").GetNumber("party_sequence");
    }

    /// <summary>
    /// Any side other than "lhs" selects the rhs fighter list.
    /// </summary>
    private void changeVanSol(string target_uid, string new_uid, string side, string job_id)
    {
        GameObject[] solList;
        if (side == "lhs")
        {
            solList = mainClass.lhsList;
        }
        else
        {
            solList = mainClass.rhsList;
        }
        // Every direct child of every fighter object in the side's list is checked by name.
        for (int i = 0; i < solList.Length; i++)
        {
            foreach (Transform child in solList[i].transform)
            {
                // changedSol.Add is false for a child already renamed in this pass. Example swap,
                // A to B in slot 0 and B to A in slot 1: the first call renames object A to "B".
                // The second call then sees two children named "B", skips the renamed one and
                // renames the original B to "A".
                if (child.name == target_uid && changedSol.Add(child))
                {
                    Debug.Log("child:" + child);
                    mainClass.ChangePosition(new_uid);    //ソルを移動
                    // The coroutine holds the Transform itself, so the rename that follows does
                    // not affect the delayed job change.
                    StartCoroutine(changeImage(child, job_id));     //ソルの画像を変更
                    // The child is renamed so that later uid lookups, including the next update,
                    // find it under the new member.
                    child.name = new_uid;
                    child.GetComponent<Animator>().Play("job_fbchange");
                }
            }
        }
    }

    /// <summary>
    /// Plays the party-change sound, waits 0.6 s of scaled game time, then hands the job id to
    /// SolderLoad on the Job/JobPosition/Job child.
    /// </summary>
    private IEnumerator changeImage(Transform sol, string job_id)
    {
        Gemini.SoundManager.Instance.PlaySE(Gemini.SoundMapper.Solve("SE_GVG_PARTY_CHANGE_01"));
        yield return new WaitForSeconds(0.6f);
        sol.transform.FindChild("Job").transform.FindChild("JobPosition").transform.FindChild("Job").GetComponent<SolderLoad>().SolderChange(job_id);
    }

    private void changeBackSol(string target_uid, string new_uid, string side)
    {
        GameObject back;
        if (side == "lhs")
        {
            back = LhsBack;
        }
        else
        {
            back = RhsBack;
        }
        // Only direct children of the back container are searched.
        foreach (Transform child in back.transform)
        {
            if (child.name == target_uid && changedSol.Add(child))
            {
                mainClass.ChangePosition(new_uid);    //ソルを移動
                // A back-row swap renames the child only; it plays no animation and changes no
                // image.
                child.name = new_uid;
                
            }
        }
    }
}


/// <summary>
/// ソルダーのデータ格納
/// </summary>
public class SolParam
{
    /// <summary>
    /// A plain mutable holder. Name starts empty and every number starts at 0 until it is filled
    /// from server JSON.
    /// </summary>
    string name = string.Empty;        //9/26name
    int jobMstId;                 // jobIDを定義9/26 jobMstId  
    int uid;                         //uid9/26
    int hp;                       //体力9/26
    int hpMax;                    //最大体力9/26
    int gvgSP;                    //充填SP 9/26
    int memberRank;               //中列後世列
    int partySequence;            //前列or後列9/26
    public string Name { get { return name; } set { name = value; } }
    public int JobMstId { get { return jobMstId; } set { jobMstId = value; } }
    public int Uid { get { return uid; } set { uid = value; } }
    public int Hp { get { return hp; } set { hp = value; } }
    public int HpMax { get { return hpMax; } set { hpMax = value; } }
    public int GvgSP { get { return gvgSP; } set { gvgSP = value; } }
    public int MemberRank { get { return memberRank; } set { memberRank = value; } }
    public int PartySequence { get { return partySequence; } set { partySequence = value; } }  
}
