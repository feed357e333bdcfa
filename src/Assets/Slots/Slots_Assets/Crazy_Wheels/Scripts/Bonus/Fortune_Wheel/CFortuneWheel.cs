/*
 * Runs the fortune wheel bonus scene. Start reads the credit balance and builds one CWheelData per
 * sector from the server's sector list; Init then sets the reward day and a spin cooldown. A spin
 * first picks the winning sector and its exact stop angle. Update then accelerates the wheel to a
 * top speed and decelerates it so it lands on that angle, and the stop button only cuts the
 * remaining turns. When the wheel stops, the reward times the reward day is added, saved and
 * counted up on screen, and a new cooldown starts.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;


using CodeStage.AntiCheat.ObscuredTypes;

//------------------------------------------------------------------------
public class CWheelData
{
    public int Reward;
    /// <summary>
    /// Percent is the roll threshold used in OnSpinButtonClick. Index is the sector position that
    /// sets the stop angle.
    /// </summary>
    public int Percent;
    public int Index;

    //------------------------------------------------------------------------
    public CWheelData(int _Reward, int _Percent, int _Index)
    {
        Reward = _Reward;
        Percent = _Percent;
        Index = _Index;
    }
}

//------------------------------------------------------------------------
public class CFortuneWheel : MonoBehaviour
{
    public Transform Wheel;

    /// <summary>
    /// Sector count, and also how many server sectors Init reads, so the server list must hold at
    /// least this many.
    /// </summary>
    public int RewardsCount = 16;
    public int TurnsCount = 3;

    public Button SpinButton;
    public Button StopButton;

    /// <summary>
    /// Degrees per second.
    /// </summary>
    public float SpeedMax = 200.0f;

    /// <summary>
    /// Degrees over which the wheel reaches SpeedMax.
    /// </summary>
    public float AccelerationDistance = 10.0f;

    private enum EWheelState
    {
        STATE_Idle = 0,
        STATE_Acceleration,
        STATE_Deceleration
    }

    public float GainCreditsTime = 0.1f;
    public float CreditsDeltaFactor = 10.0f;

    public GameObject TimeImage;
    public Text TimeText;
    public Text TimeTextBg;

    private AudioSource m_Audio;

    public AudioClip BackClose;
    public AudioClip GainedReward;
    public AudioClip ButtonStartPressed;
    public AudioClip ButtonStopPressed;

    public float ExitTimeout = 1.0f;

    public TMPro.TextMeshProUGUI CreditsText;

    private float m_Time;

    private float m_SectorAngle;

    private EWheelState m_State;
    private float m_Acceleration;
    private float m_Speed;
    private float m_SpeedMax;
    /// <summary>
    /// Accumulated rotation in degrees. It is not wrapped during a spin and is reduced modulo 360
    /// only when a spin ends.
    /// </summary>
    private float m_Angle;
    /// <summary>
    /// Absolute angle at which the current spin stops.
    /// </summary>
    private float m_AngleTarget;
    private int m_Index;
    private int m_TargetIndex;

    private List<CWheelData> m_WheelData;

    private int m_Credits;

    private float m_FortuneWheelTime;
    private int m_FortuneWheelReward;

    /// <summary>
    /// Multiplier for the spin reward, read from UserManager in Init.
    /// </summary>
    private int m_RewardDay = 1;

    private float FullAngle = 360.0f;

    private int m_RewardValue = 100;

    private int MsecInSec = 1000;
    /// <summary>
    /// Cooldown between spins in milliseconds, here 10 seconds.
    /// </summary>
    private long DebugFortuneWheelPeriod = 10000;

    public List<GameObject> RewardDays;

    private bool m_IsInitialized = false;

    //------------------------------------------------------------------------
    void Start()
    {
        m_Audio = GetComponent<AudioSource>();

        // The key must match the one used when credits were stored, or the read decodes a wrong
        // value.
        ObscuredPrefs.CryptoKey = CSlotMachineBase.AntiCheatCryptoKey;
        m_Credits = ObscuredPrefs.GetInt("Credits");
        SetCreditsText(m_Credits);

        m_WheelData = new List<CWheelData>();

        Init();
    }

    //------------------------------------------------------------------------
    private void Init()
    {
        List<GameServer.WheelSector> Sectors = GameServer.FortuneWheelServer.GetSectors();

        for (int i = 0; i < RewardsCount; i++)
        {
            m_WheelData.Add(new CWheelData(Sectors[i].Reward, Sectors[i].Percent, i));
        }

        // With 16 sectors, each covers 22.5 degrees.
        m_SectorAngle = FullAngle / RewardsCount;

        UserManager.Instance.UpdateRewardDay();
        m_RewardDay = UserManager.Instance.GetRewardDay();
        SetActiveRewardDay(m_RewardDay);

        long SinceLastSpin = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - GameServer.FortuneWheelServer.GetLastSpinTime();
        // Remaining cooldown in seconds. With a last spin 4000 ms ago, (10000 - 4000) / 1000 = 6.
        // A negative result means a spin is already available.
        m_FortuneWheelTime = (float)(DebugFortuneWheelPeriod - SinceLastSpin) / MsecInSec;
        SetWheelButtonActive(m_FortuneWheelTime <= 0.0f);

        m_IsInitialized = true;
    }

    //------------------------------------------------------------------------
    void Update()
    {
        if (m_FortuneWheelTime > 0.0f)
        {
            // The cooldown counts down before the state switch, so it runs while the wheel is idle
            // too.
            m_FortuneWheelTime -= Time.deltaTime;
            SetTimeText(m_FortuneWheelTime);

            if (m_FortuneWheelTime <= 0.0f)
            {
                SetWheelButtonActive(true);
            }
        }

        float IncTime = Time.deltaTime;

        switch (m_State)
        {
            case EWheelState.STATE_Idle:         return;
            case EWheelState.STATE_Acceleration:
                if (m_Speed < m_SpeedMax)
                {
                    m_Speed += IncTime * m_Acceleration;
                }
                else
                {
                    // Once top speed is reached, the rate is set so that speed falls to zero over
                    // the remaining distance.
                    m_State = EWheelState.STATE_Deceleration;
                    m_Acceleration = CalculateAcceleration(m_Speed, m_AngleTarget - m_Angle);
                }
                break;
            case EWheelState.STATE_Deceleration:
                // Speed is reduced only while one step is under a fifth of the current speed.
                // Below that, the wheel keeps a small constant speed and still reaches the target
                // instead of stalling short of it.
                if (IncTime * m_Acceleration * 5.0f < m_Speed)
                {
                    m_Speed -= IncTime * m_Acceleration;
                }    
                break;
        }

        m_Angle += IncTime * m_Speed;
        RotateWheel(m_Angle);

        // Snapping to the target removes the last frame's overshoot. Wrapping the angle makes the
        // next spin start between 0 and 360.
        if (m_Angle >= m_AngleTarget)
        {
            RotateWheel(m_AngleTarget);
            m_Index = m_TargetIndex;
            m_Angle = m_AngleTarget % FullAngle;
            m_State = EWheelState.STATE_Idle;
            OnSpinFinished();
        }
    }

    //------------------------------------------------------------------------
    public void OnSpinButtonClick()
    {
        // Fallback sector and reward, used when no roll below succeeds.
        m_TargetIndex = 8;
        m_RewardValue = 100;

        foreach (CWheelData WheelData in m_WheelData)
        {
            // Integer Range excludes its upper bound, so Rand is 0 to 99 and Rand <= Percent wins
            // with chance (Percent + 1) / 100; Percent 10 wins 11 times in 100. Sectors are tried
            // in list order, so a later sector is reached only after every earlier roll fails.
            int Rand = UnityEngine.Random.Range(0, 100);

            if (Rand <= WheelData.Percent)
            {
                m_RewardValue = WheelData.Reward;
                m_TargetIndex = WheelData.Index;
                break;
            }
        }

        // An offset within a third of the sector keeps the stop point at least a sixth of a sector
        // from either edge, which is 3.75 degrees at 16 sectors.
        float SectorChange = UnityEngine.Random.Range(-m_SectorAngle / 3.0f, m_SectorAngle / 3.0f);

        // Example for sector 2 with 16 sectors and 3 turns: 2 * 22.5 + 3 * 360 + 11.25 = 1136.25,
        // plus the offset.
        m_AngleTarget = m_TargetIndex * m_SectorAngle + TurnsCount * FullAngle + m_SectorAngle / 2.0f + SectorChange;

        m_State = EWheelState.STATE_Acceleration;
        m_Speed = 0.0f;
        m_SpeedMax = SpeedMax;
        // With the defaults, a = 200² / (2 * 10) = 2000 degrees per second squared, so top speed
        // is reached within about 10 degrees.
        m_Acceleration = CalculateAcceleration(m_SpeedMax, AccelerationDistance);
        SpinButton.gameObject.SetActive(false);
        StopButton.interactable = true;
        m_Audio.PlayOneShot(ButtonStartPressed);
    }

    //------------------------------------------------------------------------
    public void OnStopButtonClick()
    {
        m_State = EWheelState.STATE_Deceleration;

        float Distance = m_AngleTarget - m_Angle;

        // Whole turns are removed until at most 540 degrees remain. This keeps the stop angle
        // modulo 360, so the same sector and offset are hit. Example: 1000 remaining becomes 640,
        // then 280.
        while (Distance > FullAngle * 1.5f)
        {
            Distance -= FullAngle;
        }

        m_AngleTarget = Distance + m_Angle;
        // The rate is recalculated from the current speed, which can still be below SpeedMax when
        // stop is pressed during acceleration.
        m_Acceleration = CalculateAcceleration(m_Speed, m_AngleTarget - m_Angle);
        StopButton.interactable = false;

        m_Audio.PlayOneShot(ButtonStopPressed);
    }

    //------------------------------------------------------------------------
    private void OnSpinFinished()
    {
        m_Audio.PlayOneShot(GainedReward);
        // Example: a reward of 500 on reward day 3 adds 1500.
        int AddValue = m_RewardValue * m_RewardDay;
        AddCredits(AddValue);
        UpdateFortuneWheelButtonState();
    }

    //------------------------------------------------------------------------
    public void OnExitButtonClick()
    {
        m_Audio.PlayOneShot(BackClose);

        StartCoroutine(DelayAction(ExitTimeout, () => 
                                                    { 
                                                     SceneManager.LoadScene("Lobby"); 
                                                    }
                                                ));
    }

    //------------------------------------------------------------------------
    private float CalculateAcceleration(float _Speed, float _Distance)
    {
        // Distance is rounded up, for example 9.2 to 10. a = v² / (2d) is the constant rate that
        // takes speed v to zero over d degrees.
        _Distance = Mathf.Ceil(_Distance);
        float Converted = _Speed * _Speed / (2.0f * _Distance);
        return Converted;
    }

    //------------------------------------------------------------------------
    private void RotateWheel(float _Angle)
    {
        // Vector3.back is (0, 0, -1), so the wheel's z rotation is the negated angle.
        Wheel.transform.localEulerAngles = Vector3.back * _Angle;
    }

    //------------------------------------------------------------------------
    private void AddCredits(int _Credits)
    {
        int Current = m_Credits;
        // The saved total changes at once; only the display counts up afterward.
        m_Credits += _Credits;

        // Float division, then rounded up: a gain of 1500 with factor 10 gives steps of 150.
        int CreditsDelta = Mathf.CeilToInt(_Credits / CreditsDeltaFactor);
        ShowGainCreditsText(Current, CreditsDelta);

        UserManager.Instance.SaveUserStates(m_Credits);
    }

    //------------------------------------------------------------------------
    private void SetCreditsText(int _Credits)
    {
        CreditsText.text = _Credits.ToString();
    }

    //------------------------------------------------------------------------
    private void ShowGainCreditsText(int _IncreaseCredits, int _CreditsDelta)
    {
        // Once the shown value would pass the real total, the exact total is shown and the chain
        // stops. Example: 1000 plus 1500 shows 1000, 1150, up to 2500; then 2650 exceeds the total
        // and 2500 is shown.
        if (_IncreaseCredits > m_Credits)
        {
            SetCreditsText(m_Credits);
            return;
        }

        SetCreditsText(_IncreaseCredits);
        StartCoroutine(DelayAction(GainCreditsTime, () => { ShowGainCreditsText(_IncreaseCredits + _CreditsDelta, _CreditsDelta); }));
    }

    //------------------------------------------------------------------------
    private IEnumerator DelayAction(float _DeltaTime, Action _Callback)
    {
        yield return new WaitForSeconds(_DeltaTime);
        _Callback();
    }

    //------------------------------------------------------------------------
    private void SetTimeText(float _TimeInSec)
    {
        if (_TimeInSec < 0.0f)
        {
            _TimeInSec = 0.0f;
        }

        // Only hours, minutes and seconds are shown. 6.4 seconds formats as "00:00:06" because
        // Seconds drops the fraction.
        TimeSpan Timespan = TimeSpan.FromSeconds(_TimeInSec);
        string TimeStr = string.Format("{0:D2}:{1:D2}:{2:D2}", Timespan.Hours,
                                                               Timespan.Minutes,
                                                               Timespan.Seconds);
        TimeText.text = TimeStr;
        TimeTextBg.text = TimeStr;
    }

    //------------------------------------------------------------------------
    private void UpdateFortuneWheelButtonState()
    {
        // The spin is recorded on the server, and the local countdown restarts from the full
        // period.
        GameServer.FortuneWheelServer.AddSpin();
        m_FortuneWheelTime = (float)DebugFortuneWheelPeriod / MsecInSec;
        SetWheelButtonActive(false);
    }

    //------------------------------------------------------------------------
    private void SetWheelButtonActive(bool _IsActive)
    {
        TimeImage.SetActive(!_IsActive);
        SpinButton.gameObject.SetActive(_IsActive);
        SpinButton.interactable = _IsActive;
        // The stop button is disabled in both cases; only OnSpinButtonClick enables it.
        StopButton.interactable = false;
    }

    //------------------------------------------------------------------------
    private void SetActiveRewardDay(int _Day)
    {
        // Days past the last object show the last one, so day 9 with 7 objects shows the 7th. Day
        // 0 or less shows none.
        _Day = Mathf.Min(_Day, RewardDays.Count);

        for (int i = 0; i < RewardDays.Count; i ++)
        {
            RewardDays[i].SetActive(i + 1 == _Day);
        }
    }
}
