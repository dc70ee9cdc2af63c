using UnityEngine;

/// <summary>
/// Add this script to an object in order to quit the running application.
/// 
/// NOTE: This script is meant to be used in a button
/// </summary>
public class ApplicationQuit : MonoBehaviour
{
    public void Execute()
    {
        Application.Quit();
    }
}
