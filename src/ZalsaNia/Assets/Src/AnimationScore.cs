using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Animation Score 
/// </summary>
public class AnimationScore : MonoBehaviour
{
    // Текст для вывода score
    public Text ScoreText; 

    //Текущие параметры анимации 
    // Время прошедшее от начала анимации
    public float CurrentTimeAnimation; 
    //Текущий показываемый SCORE
    public float CurrentShowedScore; 

    //Задаваемый LIMIT
    public int LimitScore; 

    //Увеличение или уменьшение в секунду
    public float deltaBySecScore;

    //Признак что анимация проигрывается 
    public bool RunAnimation;

    //Время анимации увеличения score
    public float TimePlusAnimation = 2f;

    //Время анимации уменьшения score
    public float TimeMinusAnimation = 0.5f; 

    /// <summary>
    /// Start
    /// </summary>
    void Start()
    {
        // Counts the shown score toward the target at a constant rate: rising over
        // TimePlusAnimation, falling over TimeMinusAnimation.
        CurrentTimeAnimation = 0f;
        CurrentShowedScore = 0f;

        RunAnimation = false;
    }

    /// <summary>
    /// SetScore - задать скор
    /// </summary>
    public void SetScore(int ScoreValue, bool WithAnimation)
    {
        if (WithAnimation)
        { 
            //Проигрывается анимация
            CurrentTimeAnimation = 0f;

            LimitScore = ScoreValue;
            // An equal target gives a zero rate, and the check in Update ends the animation on the
            // next frame.
            if (LimitScore >= CurrentShowedScore)
            {
                // Example: 100 to 500 over 2 s is 200 per second; 500 to 100 over 0.5 s is -800
                // per second.
                deltaBySecScore = (LimitScore - CurrentShowedScore) / TimePlusAnimation;
            }
            else
            {
                deltaBySecScore = (LimitScore - CurrentShowedScore) / TimeMinusAnimation;
            }

            //Запускаем анимацию
            RunAnimation = true;

        }
        else
        {
            LimitScore = ScoreValue;
            CurrentShowedScore = ScoreValue;

            SetCreditText(LimitScore);
        }

    }

    private void SetCreditText(int Value)
    {
        ScoreText.text = UserManager.Instance.FormatCredits(Value);
    }

    /// <summary>
    /// Update is called once per frame
    /// Изменение показываемого Score до устанвоенного значения
    /// </summary>
    void Update()
    {
        if (RunAnimation)
        {
            //Вычисляем сколько должно быть отображен Score в этом кадре
            CurrentShowedScore += deltaBySecScore * Time.deltaTime;

            // The last frame usually overshoots, so the shown value is snapped to the target.
            if (((CurrentShowedScore >= LimitScore) && (deltaBySecScore >= 0)) || 
                ((CurrentShowedScore <= LimitScore) && (deltaBySecScore < 0)))
            {
                //Анимация закончилась 
                CurrentShowedScore = LimitScore;  
                RunAnimation = false;
            }

            // The fractional value is truncated for display.
            SetCreditText((int)CurrentShowedScore);
        }
    }
}
