/*
 * A character in the scene: it exposes its serialized stat bonuses read-only, fires Animator
 * triggers named by the ANIM_ constants, emits a set number of particles as a gift and plays walk
 * and pop clips through AudioManager.
 */
using Common.Audio;
using System.Collections.Generic;
using UnityEngine;

public class Character : MonoBehaviour
{
    public const string ANIM_WALK = "Walk";
    public const string ANIM_IDLE = "Idle";
    public const string ANIM_POP = "Pop";
    public const string ANIM_HAPPY = "Happy";

    [SerializeField]
    private List<CardData.StatsValue> _statsBonus = new List<CardData.StatsValue>();

    [SerializeField]
    private int m_ParticleCount = 1;

    private Animator m_Animator;
    private ParticleSystem m_Particles;

    [SerializeField]
    private AudioClip m_WalkLeftClip;

    [SerializeField]
    private AudioClip m_WalkRightClip;

    [SerializeField]
    private AudioClip m_PopClip;

    public IReadOnlyList<CardData.StatsValue> StatsBonus
    {
        get
        {
            return _statsBonus.AsReadOnly();
        }
    }

    private void Awake()
    {
        m_Animator = GetComponent<Animator>();
        // Takes the first ParticleSystem on this object or its children; GiveGift emits
        // m_ParticleCount particles from it.
        m_Particles = GetComponentInChildren<ParticleSystem>();
    }

    public void PlayAnimation(string anim)
    {
        // Characters without an Animator ignore animation requests.
        if (m_Animator != null)
        {
            m_Animator.SetTrigger(anim);
        }
    }

    public void GiveGift()
    {
        m_Particles.Emit(m_ParticleCount);
    }

    public void WalkLeft()
    {
        AudioManager.Instance.PlaySFX(m_WalkLeftClip, true);
    }

    public void WalkRight()
    {
        AudioManager.Instance.PlaySFX(m_WalkRightClip, true);
    }

    public void PlayPopClip()
    {
        AudioManager.Instance.PlaySFX(m_PopClip, true);
    }
}
