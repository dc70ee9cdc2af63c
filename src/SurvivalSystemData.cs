/*
 * Asset listing the resource definitions a SurvivalSystemController tracks.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Survival System Data", menuName = "Data/Survival System")]
public class SurvivalSystemData : ScriptableObject
{
    public ResourceData[]           Resources       = null;
}
