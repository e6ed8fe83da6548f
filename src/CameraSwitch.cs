/*
 * Cycles through a fixed list of objects, keeping exactly one active and showing its name in a
 * text label. The index starts at 0, so the label first shows the first entry.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraSwitch : MonoBehaviour
{
    public GameObject[] objects;
    public Text text;
    private int m_CurrentActiveObject = 0;


    void OnEnable()
    {
        text.text = objects[m_CurrentActiveObject].name;
    }

    public void NextCamera()
    {
        // The index wraps to the start: with three objects, index 2 goes back to 0.
        int indexToUpdate = m_CurrentActiveObject + 1 >= objects.Length? 0: m_CurrentActiveObject+1;
        for (int index = 0; index < objects.Length; index++)
        {
            if (index == indexToUpdate)
            {
                objects[index].SetActive(true);
            }
            else
            {
                objects[index].SetActive(false);
            }
        }
        m_CurrentActiveObject = indexToUpdate;
        text.text = objects[m_CurrentActiveObject].name;
    }
}
