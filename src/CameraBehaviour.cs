/*
 * Switches among three Cinemachine virtual cameras (normal, zoom and quest map), shakes the active
 * one and tweens its orthographic size. Events registered in InitEvents drive this, along with
 * direct calls. CurrentCamera records which camera shake and zoom act on, and each switch also
 * sets which camera GameObjects are active. The stored Database's DisableScreenShake setting can
 * turn off shaking.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;

public class CameraBehaviour : MonoBehaviour, IListener{
    public Vector3 OriginalPosition;

    public float ProjectionSize;
    
    private GameObject Middle;

    public CinemachineVirtualCamera CurrentCamera;

    public CinemachineVirtualCamera NormalCamera;

    public CinemachineVirtualCamera ZoomCamera;

    public CinemachineVirtualCamera QuestMapCamera;

    public Transform ZoomTarget;

    public float AmplitudeGain;
    private float time = 0.3f;

    private Database Database;
    
    /// <summary>
    /// InitEvents must run before these events arrive; if Database is passed as null, shaking stays
    /// enabled.
    /// </summary>
    public void InitEvents(EventManager eventManager, Database database)
    {
        Database = database;
        eventManager.addListener(this, Event.EventTypes.ZOOM_IN_SLOW_TIME);
        eventManager.addListener(this, Event.EventTypes.RESET_CAMERA);
        eventManager.addListener(this, Event.EventTypes.SHAKE_CAMERA);
        eventManager.addListener(this, Event.EventTypes.BATTLE_START_ZOOMOUT);
    }

    public void handleEvent(List<InfoObject> infoObjects, Event.EventTypes eventType)
    {
        switch (eventType){
            case Event.EventTypes.ZOOM_IN_SLOW_TIME:
                // Zooming needs exactly one info object, whose vector gives the world point to
                // zoom on; any other count is ignored.
                if(infoObjects.Count == 1)
                {
                    ZoomTarget.position = infoObjects[0].infoObjectVector3;

                    NormalCamera.gameObject.SetActive(false);
                    ZoomCamera.gameObject.SetActive(true);
                    CurrentCamera = ZoomCamera;   
                }
                break;
            case Event.EventTypes.RESET_CAMERA:
                NormalCamera.gameObject.SetActive(true);
                ZoomCamera.gameObject.SetActive(false);
                CurrentCamera = NormalCamera;   
                break;
            case Event.EventTypes.SHAKE_CAMERA:
                if(Database == null || !Database.DisableScreenShake)
                {
                    // The amplitude jumps straight to AmplitudeGain, and stopShaking then decays
                    // it.
                    CurrentCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain = AmplitudeGain;
                    StartCoroutine(stopShaking());
                }
                break;
            case Event.EventTypes.BATTLE_START_ZOOMOUT:
                // The lens is shrunk by 2 and tweened back over 1, for example 7 → 5 → 7, so the
                // battle opens zoomed in and eases out. NormalCamera is not reactivated here.
                CurrentCamera = NormalCamera;
                float oldValue = CurrentCamera.m_Lens.OrthographicSize;
                CurrentCamera.m_Lens.OrthographicSize -= 2;
                LeanTween.value(gameObject, CurrentCamera.m_Lens.OrthographicSize, oldValue, 1f)
                .setOnUpdate( (float value) => {
                    CurrentCamera.m_Lens.OrthographicSize = value;
                });
                break;
        }
    }

    public void ZoomOut()
    {
        CurrentCamera = NormalCamera;
        float oldValue = CurrentCamera.m_Lens.OrthographicSize;
        // ZoomOut grows the lens by 2 from its current size, so repeated calls add up, for example
        // 5 → 7 → 9.
        LeanTween.value(gameObject, CurrentCamera.m_Lens.OrthographicSize, oldValue + 2f, 1f)
                .setOnUpdate( (float value) => {
                    CurrentCamera.m_Lens.OrthographicSize = value;
                });
    }

    public void SetQuestMapCamera(Transform figure)
    {
        CurrentCamera = QuestMapCamera;
        // The camera is placed at the figure's x and y with z fixed at -5.
        CurrentCamera.transform.position = new Vector3(figure.position.x, figure.position.y, -5f);
        QuestMapCamera.gameObject.SetActive(true);
        NormalCamera.gameObject.SetActive(false);
        ZoomCamera.gameObject.SetActive(false);
    }

    public void SetQuestMapCamera()
    {
        CurrentCamera = QuestMapCamera;
        QuestMapCamera.gameObject.SetActive(true);
        NormalCamera.gameObject.SetActive(false);
        ZoomCamera.gameObject.SetActive(false);
    }

    public void SetBattleCamera()
    {
        CurrentCamera = NormalCamera;
        QuestMapCamera.gameObject.SetActive(false);
        NormalCamera.gameObject.SetActive(true);
        ZoomCamera.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
    }

    /// <summary>
    /// Fades the shake over 40 steps within 0.3 seconds of real time. Each step subtracts
    /// AmplitudeGain/40; a gain of 2, for example, drops by 0.05 every 0.0075 s.
    /// WaitForSecondsRealtime ignores timeScale, so the fade still runs while time is slowed. The
    /// Perlin component is captured at the start, so a camera switch mid-shake still fades the
    /// original.
    /// </summary>
    public IEnumerator stopShaking()
    {
        int steps = 40;
        float duration = 0.3f;
        float stepTime = duration / steps;
        float stepDecrease = AmplitudeGain / steps;
        CinemachineBasicMultiChannelPerlin perlin = CurrentCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();
        for (int i = 0; i < steps; i++)
        {
            perlin.m_AmplitudeGain -= stepDecrease;       
            yield return new WaitForSecondsRealtime(stepTime);
        }
        // Forces an exact zero to clear any leftover from float subtraction.
        perlin.m_AmplitudeGain = 0;
        yield return null;
    }
}
