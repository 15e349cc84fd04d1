/*
 * Moves a touch effect to the pointer and toggles three child particle systems, named 0, 1 and 2,
 * from mouse-button input. Update drives NewControl: pressing restarts the effect and sets a 1 s
 * countdown, holding keeps the countdown at that value while following the pointer, and after
 * release the countdown drains, so the effect hides about a second later. ShowEffect and
 * EffectOver share the onShow flag, which stops them from repeating every frame.
 */
using UnityEngine;
using System.Collections;

public class TouchEffect : MonoBehaviour
{
    private Vector3 pos;
    ParticleSystem particleSystem0;
    ParticleSystem particleSystem1;
    ParticleSystem particleSystem2;
    float downTime;
    float downTimeMin = 0.3f;

    float endTimeMax = 1.0f;
    float endTime;
    bool onShow;
    // Use this for initialization
    void Start()
    {

        // Requires child objects named 0, 1 and 2, each carrying a ParticleSystem.
        particleSystem0 = transform.FindChild("0").GetComponent<ParticleSystem>();
        particleSystem1 = transform.FindChild("1").GetComponent<ParticleSystem>();
        particleSystem2 = transform.FindChild("2").GetComponent<ParticleSystem>();
        // With endTime 0 and onShow false, nothing is toggled before the first press, so the
        // children keep their initial state.
        endTime = 0;

    }

    // Update is called once per frame
    void Update()
    {
        NewControl();

    }

    void NewControl()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Forcing onShow to false lets the check below call ShowEffect again, reactivating the
            // children on every new press.
            EffectOver();
            endTime = endTimeMax;
        }
        if (Input.GetMouseButton(0))
        {
            SetTouchPos();
            transform.localPosition = pos;
        }
        else
        {
            endTime -= Time.deltaTime;
        }
        // An endTime of exactly 0 triggers neither branch.
        if (!onShow && endTime > 0) ShowEffect();
        else if (onShow && endTime < 0) EffectOver();
    }

    void OldControl()
    {
        if (Input.GetMouseButtonDown(0))
        {
            if (Time.time - downTime < downTimeMin)
            {
                EffectOver();
                StopCoroutine(EffectOverIE());
            }

            ShowEffect();
            downTime = Time.time;
        }
        if (Input.GetMouseButton(0))
        {
            if (particleSystem1.particleCount > 0)
            {
                particleSystem1.emissionRate = 2;
            }
            SetTouchPos();
            transform.localPosition = pos;
        }

        if (Input.GetMouseButtonUp(0))
        {
            if (Time.time - downTime < downTimeMin)
            {
                StartCoroutine(EffectOverIE());
            }
            else
            {
                EffectOver();
            }
        }
    }

    IEnumerator EffectOverIE()
    {
        yield return new WaitForSeconds(downTimeMin);
        EffectOver();
    }

    void ShowEffect()
    {
        onShow = true;
        particleSystem1.gameObject.SetActive(true);
        particleSystem0.gameObject.SetActive(true);
        particleSystem2.enableEmission = true;
    }

    void EffectOver()
    {
        particleSystem1.gameObject.SetActive(false);
        particleSystem0.gameObject.SetActive(false);
        particleSystem2.enableEmission = false;
        onShow = false;
    }

    void SetTouchPos()
    {
        // Shifts screen pixels so the screen centre becomes the origin; on a 1920x1080 screen,
        // (960,540) maps to (0,0), and integer division halves an odd width downward, for example
        // 1081 to 540.
        pos = Input.mousePosition;
        pos.x =pos.x- Screen.width / 2;
        pos.y =pos.y-  Screen.height / 2;
    }
}
