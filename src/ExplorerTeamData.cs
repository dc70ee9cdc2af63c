/*
 * Asset holding a team's resource definitions, whose order sets the controller's slots, plus
 * consumption and production definitions.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Explorer Team Data",menuName = "Data/Explorer Team")]
public class ExplorerTeamData : ScriptableObject
{
    public ResourceData[] Resources;

    public App.ResourceTimeUpdaterDefinition[] Consumptions;
    public App.ResourceTimeUpdaterDefinition[] Productions;
}
