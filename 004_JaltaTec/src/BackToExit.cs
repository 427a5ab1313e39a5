/*
 * Quits the application when Escape is released, either at once or, with double press required,
 * only on a second release within the threshold.
 */
using UnityEngine;
public class BackToExit : MonoBehaviour
{
    [SerializeField] bool isDoublePressRequired;
    private float interPressTreshold = .7f;
    private float lastPressTime;

    private void Update()
    {
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            HandleBackButtonPress();
        }
    }

    private void HandleBackButtonPress()
    {
        if (isDoublePressRequired)
        {
            // Example: releases at 3.0s and 3.5s differ by 0.5, below 0.7, so the second release
            // quits.
            if (Time.time - lastPressTime < interPressTreshold)
            {
                Application.Quit();
            }

        }
        else
        {
            Application.Quit();
        }
        // Stamped on every release, so each press opens a new window for the next one.
        lastPressTime = Time.time;
    }
}
