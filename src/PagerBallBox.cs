/*
 * Plain holder for one pager ball object and its on and off child objects, with no logic of its
 * own.
 */
using UnityEngine;

public class PagerBallBox{
    /*
     * Pagerボール内の情報を管理できるヨー
     */
    GameObject pagerBallObj;
    GameObject pagerBallOn;
    GameObject pagerBallOff;

    public GameObject PagerBallObj {
        get{ return this.pagerBallObj; }
        set{ this.pagerBallObj = value; }
    }
    public GameObject PagerBallOn {
        get{ return this.pagerBallOn; }
        set{ this.pagerBallOn = value; }
    }
    public GameObject PagerBallOff {
        get{ return this.pagerBallOff; }
        set{ this.pagerBallOff = value; }
    }
}
