/*
 * Fills one leaderboard row with a name, formatted time, score and rank, tinting the star by
 * place.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RouteScore : MonoBehaviour
{
    [SerializeField] private Color firstPlaceColor;
    [SerializeField] private Color secondPlaceColor;
    [SerializeField] private Color thirdPlaceColor;
    [SerializeField] private Color otherPlaceColor;
    [SerializeField] private Image starImage;
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI timeText;
    [SerializeField] private TextMeshProUGUI scoreText;
    [SerializeField] private TextMeshProUGUI positionText;

    public void SetValues(string name, float time, float score, int position)
    {
        nameText.text = name;
        timeText.text = "Laikas: " + GetTimeText(time);
        scoreText.text = score.ToString();
        positionText.text = position + ".";
        // Places 1 to 3 get their own star colors; any other position, including 0 or negatives,
        // gets otherPlaceColor and black position text.
        switch (position)
        {
            case 1:
                starImage.color = firstPlaceColor;
                break;
            case 2:
                starImage.color = secondPlaceColor;
                break;
            case 3:
                starImage.color = thirdPlaceColor;
                break;
            default:
                starImage.color = otherPlaceColor;
                positionText.color = Color.black;
                break;
        }
    }

    /// <summary>
    /// Whole seconds as hh:mm:ss with the fraction dropped: 3725.9 gives 01:02:05. Hours are not
    /// wrapped, so 100 hours prints 100.
    /// </summary>
    public string GetTimeText(float time)
    {
        var seconds = ((int) (time % 60)).ToString("D2");
        var minutes = ((int) time / 60 % 60).ToString("D2");
        var hours = ((int) time / 60 / 60).ToString("D2");
        return hours + ":" + minutes + ":" + seconds;
    }
}
