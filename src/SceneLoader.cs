using UnityEngine;
using UnityEngine.SceneManagement;


/// <summary>
/// Add this script to an object in order to load a scene
/// 
/// NOTE: This script is meant to be used in a button
/// </summary>
public class SceneLoader : MonoBehaviour
{
    public string       SceneName;
    public bool         IsAutomatic         = false;
    public float        AutomaticTimeout    = 0f;

    /// <summary>
    /// Created only when an automatic load has a positive delay; stopped on destroy so no scene
    /// load fires after this object is gone.
    /// </summary>
    private Tools.DelayedTaskManager    m_AutoLoadTask = null;

    public void Execute()
    {
        SceneManager.LoadScene(SceneName);
    }

    private void Awake()
    {
        m_AutoLoadTask = null;
    }

    private void OnDestroy()
    {
        if (m_AutoLoadTask != null)
        {
            m_AutoLoadTask.StopAll();
        }
    }

    /// <summary>
    /// A timeout of zero or less loads the scene straight away.
    /// </summary>
    private void Start()
    {
        if (IsAutomatic)
        {
            if (AutomaticTimeout > 0f)
            {
                m_AutoLoadTask  = new Tools.DelayedTaskManager(this);
                m_AutoLoadTask.Start(AutomaticTimeout, () => Execute());
            }
            else
            {
                Execute();
            }
        }
    }
}
