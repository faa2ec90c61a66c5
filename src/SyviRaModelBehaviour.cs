/*
 * Coordinates the fairy sequence with a small state machine driven by tracking events.
 * OnFoundTarget picks up the FairyAnimMgr under the found target and sets HideEffect. The next
 * Update hides the ink effect, the one after starts the fairy animation, and the state then rests
 * at ShowSecnondAnim until StopPouring or a lost target resets it. Awake sets the static Instance
 * used by other scripts and computes isNeedGranted from the current date, which shows the tip and
 * makes the tracking handler skip found and lost handling.
 */
using System;
using UnityEngine;

public class SyviRaModelBehaviour : MonoBehaviour
{
    #region 一些全局属性
    public enum AnimState
    {
        ReadyOrFinish, //动画结束
        HideEffect,    //隐藏水墨天女散花的特效
        ShowApperacneAnim,//显示外观动画
        ShowSecnondAnim,//仙女驾云出来 倒酒
    }
    public GameObject syviraPrefab;

    public GameObject effectObj;//水墨特效

    private FairyAnimMgr curAnimMgr;//获取动画本身脚本

    /// <summary>
    /// Defaults to ReadyOrFinish, the first enum member, so Update does nothing until a target is
    /// found.
    /// </summary>
    private AnimState curAnimState;//获取当前动画进度

    public static SyviRaModelBehaviour Instance;//统一调度脚本
    #endregion


    public bool isNeedGranted;

    public GameObject tip;
    // Use this for initialization
    void Awake()
    {
        // The first instance to wake keeps the static slot; later ones run but are never Instance.
        if (Instance == null)
        {
            Instance = this;
        }
        // True once local time reaches the fixed date; tip must be assigned or this line throws.
        isNeedGranted=TimeUnload();
        tip.SetActive(isNeedGranted);
    }

    public void OnFoundTarget(SyviraTrackableEventHandler trackHandler)
    {
        // When no FairyAnimMgr is found, the previous one is kept, but the state still moves to
        // HideEffect.
        if (trackHandler.GetComponentInChildren<FairyAnimMgr>())
        {
            curAnimMgr = trackHandler.GetComponentInChildren<FairyAnimMgr>();
        }
        curAnimState = AnimState.HideEffect;
    }

    public void OnLostTarget(SyviraTrackableEventHandler trackHandler)
    {
        if (effectObj != null)
        {
            effectObj.SetActive(true);
        }

        // Here a missing FairyAnimMgr replaces the field with null, and the state is then left
        // unchanged.
        curAnimMgr = trackHandler.GetComponentInChildren<FairyAnimMgr>();
        if (curAnimMgr != null)
        {
            curAnimState = AnimState.ReadyOrFinish;
            curAnimMgr.StopAnim();
        }
    }

    private void Update()
    {
        if (curAnimState == AnimState.HideEffect)
        {
            // effectObj is not null-checked here, so it must be assigned by the time a target is
            // found.
            effectObj.SetActive(false);
            // One step per frame: found in frame N, effect hidden in the next Update, animation
            // started the frame after.
            curAnimState = AnimState.ShowApperacneAnim;
        }
        else if (curAnimState == AnimState.ShowApperacneAnim)
        {
            if (curAnimMgr != null)
            {
                curAnimMgr.StartPlayAnim();
            }
            // ShowSecnondAnim has no branch, so the state stays here.
            curAnimState = AnimState.ShowSecnondAnim;
        }
    }


    public void StopPouring()
    {
        curAnimState = AnimState.ReadyOrFinish;
    }

    private bool TimeUnload()
    {
        var now = DateTime.Now;
        // The string is parsed with the current culture and compared against local time.
        var future = Convert.ToDateTime("2021-1-31");
        var result = now >= future;
        Debug.Log(result);
        return result;
    }
}
