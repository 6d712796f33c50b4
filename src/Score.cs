/*
 * Route entry that shows a route name; loading a scene navigates to it and saves the entry's id as
 * the last route.
 */
using TMPro;
using UnityEngine;

public class Score : MonoBehaviour
{
  [SerializeField] private TextMeshProUGUI routeNameText;
  private int ID;

  public void SetValues(string name, int id)
  {
    routeNameText.text = name;
    ID = id;
  }

  public void LoadScene(ScreenSO scene)
  {
    Singleton<NavigationManager>.Instance.SoftNavigate(scene);
    SaveManager.SaveIntValue(SaveManager.LastRouteID, ID);
  }
}
