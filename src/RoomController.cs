using UnityEngine;
using RoomMetaType = App.RoomMetaType;
using Resource = App.Resource;
using ResourceUpdater = App.ResourceUpdater;
using ConnectionDirection = App.ConnectionDirection;
using ConnectionType = App.ConnectionType;

using System.Linq;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Room controller.
/// </summary>
public class RoomController : MonoBehaviour
{
    /// <summary>
    /// Immutable data associated to the room.
    /// </summary>
    public RoomData Data;

    /// <summary>
    /// Types of connections present in the room.
    /// </summary>
    public ConnectionType ConnectionType;

    /// <summary>
    /// Transforms containing hide system.
    /// </summary>
    public Transform[] MasksForDiscoveringAnimation;

    /// <summary>
    /// Transform where the explorer will come and stay when the room is discovered.
    /// </summary>
    public Transform[] ExplorerTargets;

    /// <summary>
    /// Indicate that the room is discovered.
    /// </summary>
    private bool m_IsDiscovered;
    /// <summary>
    /// Indicate that the room is activated and can produce or consume.
    /// </summary>
    private bool m_IsActivated;

    /// <summary>
    /// This is the machine instantiated in Awake as a child of the room.
    /// </summary>
    private MachineController m_Machine;
    /// <summary>
    /// Object used to update resource increments using rules defined in RoomData.
    /// </summary>
    private ResourceUpdater m_ResourceUpdater;

    /// <summary>
    /// Time in seconds needed to activate the room.
    /// </summary>
    private float m_TimeForActivation;

    /// <summary>
    /// Coroutine created when the room is discovered and must be activated after some time.
    /// </summary>
    private Tools.Coroutine m_DiscoveringCoroutine;

    /// <summary>
    /// List containing all the materials that will be manipulated for the discovering animation.
    /// </summary>
    private List<Material> m_MaskMaterialsForDiscoveringAnimation;

    /// <summary>
    /// Indicate that the room is discovered.
    /// </summary>
    public bool IsDiscovered
    {
        get
        {
            return m_IsDiscovered;
        }
    }
    /// <summary>
    /// Indicate that the room is activated and can produce or consume.
    /// </summary>
    public bool IsActivated
    {
        get
        {
            return m_IsActivated;
        }
    }

    public MachineController Machine
    {
        get
        {
            return m_Machine;
        }
    }

    /// <summary>
    /// Update the increments of all resources based on productions and consumptions defined in the room data.
    /// </summary>
    /// <param name="ResourceValueIncrements">Dictionary containing resource increments that will be updated.</param>
    public void UpdateIncrements(Dictionary<Resource, float> ResourceValueIncrements)
    {
        // Update resource increments using productions and consumptions defined in the room data.
        m_ResourceUpdater.UpdateIncrements(ResourceValueIncrements, Data.Consumptions, Data.Productions);
    }

    /// <summary>
    /// Indicate to the room that it has been discovered.
    /// </summary>
    /// <param name="TimeForActivation">Time in seconds needed to activate the room (if 0 then the room is instanly activated).</param>
    /// <returns>True if and only if the room was not discovered and the discovering/activation process will start.</returns>
    public bool Discover(float TimeForActivation = 0.0f)
    {
        if (m_IsDiscovered == true)
        {
            return false;
        }

        m_IsDiscovered = true;
        // All children are shown, including the masks, so they can cover the room while they fade
        // out.
        UpdateVisibility();

        // Negative durations are treated as 0, which means instant activation.
        m_TimeForActivation = Mathf.Max(0.0f, TimeForActivation);

        if (m_TimeForActivation > 0)
        {
            m_DiscoveringCoroutine = new Tools.Coroutine(this, AnimateDiscovering);
            m_DiscoveringCoroutine.Start();
        }
        else
        {
            // Immediatly remove all the masks and activate the room.
            if (MasksForDiscoveringAnimation != null)
            {
                foreach (Transform MaskForDiscoveringAnimation in MasksForDiscoveringAnimation)
                {
                    MaskForDiscoveringAnimation.gameObject.SetActive(false);
                }
            }
            // The room only starts producing or consuming once it is activated. On this path that
            // happens at the moment of discovery.
            m_IsActivated = true;
        }

        return true;
    }

    /// <summary>
    /// Gather all the materials associated to all the masks used to animate the discovering process.
    /// The material are then duplicated to avoid glitches with the transparency blending due to the other
    /// instances of room.
    /// </summary>
    private void InitializeMasksForDiscoveringAnimation()
    {
        // The materials are copied, because fading a shared material would also fade the masks of
        // every other room that uses it.
        m_MaskMaterialsForDiscoveringAnimation = new List<Material>();
        if (MasksForDiscoveringAnimation != null && MasksForDiscoveringAnimation.Length >= 1)
        {
            foreach (Transform Mask in MasksForDiscoveringAnimation)
            {
                Renderer[] Renderers = Mask.GetComponentsInChildren<Renderer>();
                foreach (Renderer Renderer in Renderers)
                {
                    // The start of this renderer's copies is remembered so exactly those copies
                    // can be assigned back to it below.
                    int ListCountBackup = m_MaskMaterialsForDiscoveringAnimation.Count;

                    int MaterialAddedCount = 0;
                    foreach (Material Material in Renderer.materials)
                    {
                        Material NewMaterial = new Material(Material);
                        m_MaskMaterialsForDiscoveringAnimation.Add(NewMaterial);
                        ++MaterialAddedCount;
                    }

                    if (MaterialAddedCount > 0)
                    {
                        // Update the materials with the new ones.
                        Renderer.materials = m_MaskMaterialsForDiscoveringAnimation.Skip(ListCountBackup).Take(MaterialAddedCount).ToArray();
                    }
                }
            }

            // Ensure that the alpha of all materials of masks are at 100%.
            foreach (Material MaskMaterialForDiscoveringAnimation in m_MaskMaterialsForDiscoveringAnimation)
            {
                MaskMaterialForDiscoveringAnimation.color = new Color(MaskMaterialForDiscoveringAnimation.color.r, MaskMaterialForDiscoveringAnimation.color.g, MaskMaterialForDiscoveringAnimation.color.b, 1.0f);
            }

            // Show all the masks.
            foreach (Transform MaskForDiscoveringAnimation in MasksForDiscoveringAnimation)
            {
                MaskForDiscoveringAnimation.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Animate the masks during discovering unveiling process.
    /// </summary>
    /// <param name="Coroutine">Coroutine handler containing all the variable between yields.</param>
    /// <returns>Enumerator used by the coroutine (Look at Coroutines in Unity API).</returns>
    private IEnumerator AnimateDiscovering(Tools.Coroutine Coroutine)
    {
        // If there are no mask materials there is nothing to fade, so the room just waits for the
        // same duration before activating.
        if (m_MaskMaterialsForDiscoveringAnimation.Count > 0)
        {
            float StartTime = Time.time;
            float EndTime = StartTime + m_TimeForActivation;
            while (Time.time <= EndTime)
            {
                // t runs from 0 to 1 over m_TimeForActivation seconds, so alpha fades linearly
                // from opaque to transparent.
                float t = Mathf.InverseLerp(StartTime, EndTime, Time.time);
                float Alpha = Mathf.Lerp(1.0f, 0.0f, t);

                foreach (Material MaskMaterialForDiscoveringAnimation in m_MaskMaterialsForDiscoveringAnimation)
                {
                    MaskMaterialForDiscoveringAnimation.color = new Color(MaskMaterialForDiscoveringAnimation.color.r, MaskMaterialForDiscoveringAnimation.color.g, MaskMaterialForDiscoveringAnimation.color.b, Alpha);
                }

                yield return null;
            }

            // Disable all the masks.
            foreach (Transform MaskForDiscoveringAnimation in MasksForDiscoveringAnimation)
            {
                MaskForDiscoveringAnimation.gameObject.SetActive(false);
            }

            // Restore the alpha of all the materials of masks.
            foreach (Material MaskMaterialForDiscoveringAnimation in m_MaskMaterialsForDiscoveringAnimation)
            {
                // Alpha is restored after the masks are disabled, so a mask that is shown again
                // starts opaque.
                MaskMaterialForDiscoveringAnimation.color = new Color(MaskMaterialForDiscoveringAnimation.color.r, MaskMaterialForDiscoveringAnimation.color.g, MaskMaterialForDiscoveringAnimation.color.b, 1.0f);
            }

            yield return null;
        }
        else
        {
            yield return new WaitForSeconds(m_TimeForActivation);
        }

        // The room activates only after the fade or wait ends. Until then its IsActivated stays
        // false.
        m_IsActivated = true;
        m_DiscoveringCoroutine = null;
    }

    /// <summary>
    /// Update the visibility of all children of the room depending on the discovering state.
    /// </summary>
    private void UpdateVisibility()
    {
        for (int ChildIndex = 0, ChildCount = transform.childCount; ChildIndex < ChildCount; ++ChildIndex)
        {
            Transform Child = transform.GetChild(ChildIndex);
            Child.gameObject.SetActive(m_IsDiscovered); // Keep only discovered nodes visible.
        }
    }

    /// <summary>
    /// Initialize the controller.
    /// </summary>
    private void Awake()
    {
        // The masks are prepared before anything else, so their materials are already copied when
        // UpdateVisibility hides them.
        InitializeMasksForDiscoveringAnimation();

        m_IsDiscovered = false;
        m_IsActivated = false;
        m_DiscoveringCoroutine = null;

        m_ResourceUpdater = new ResourceUpdater();

        // Pick the machine to create using the weights of the available equipments.
        MachineController MachinePrefabToInstanciate = null;

        // The weighted draw only runs when there is a choice. A single equipment falls through to
        // the uniform pick, which always selects it.
        if (Data.AvailableEquipments.Length > 1)
        {
            float TotalWeight = Data.AvailableEquipments.Select((Equipment) => { return Equipment.WeightToBePresent; }).Sum();
            // The float overload includes TotalWeight itself. A roll equal to the total never goes
            // below 0, and the uniform pick below then applies.
            float PossibleWeight = Random.Range(0, TotalWeight);

            for (int EquipmentIndex = 0; EquipmentIndex < Data.AvailableEquipments.Length; ++EquipmentIndex)
            {
                // The roll is walked through the cumulative weights. For example, with weights 1
                // and 3 a roll of 2.5 goes to 1.5 and then -1.5, so the second equipment is
                // chosen.
                PossibleWeight -= Data.AvailableEquipments[EquipmentIndex].WeightToBePresent;
                if (PossibleWeight < 0)
                {
                    MachinePrefabToInstanciate = Data.AvailableEquipments[EquipmentIndex].MachinePrefab;
                    break;
                }
            }
        }

        if (MachinePrefabToInstanciate == null)
        {
            // AvailableEquipments must not be empty, or this index throws.
            int EquipmentIndexToCreate = Random.Range(0, Data.AvailableEquipments.Length);
            MachinePrefabToInstanciate = Data.AvailableEquipments[EquipmentIndexToCreate].MachinePrefab;
        }

        // The machine is parented to the room and its local transform is reset, so it sits at the
        // room's origin.
        m_Machine = Instantiate<MachineController>(MachinePrefabToInstanciate, transform).GetComponent<MachineController>();
        m_Machine.transform.localPosition = Vector3.zero;
        m_Machine.transform.localRotation = Quaternion.identity;
        m_Machine.transform.localScale = Vector3.one;

        // This runs after the machine is instantiated so that the machine is hidden too until the
        // room is discovered.
        UpdateVisibility();
    }

    /// <summary>
    /// Method called when RoomController instance is destroyed.
    /// </summary>
    private void OnDestroy()
    {
        if (m_DiscoveringCoroutine != null)
        {
            m_DiscoveringCoroutine.Stop();
        }
    }
}
