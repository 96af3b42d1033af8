/*
 * Adds health behaviour to a game item object: Init treats the item as HP, sizes any NavMeshAgent
 * to its radius and can create a health bar as world UI, hidden until the first damage. On a
 * damage event it runs _DamageActions and shows the bar with current over maximum health; on a
 * death event it runs _DestroyActions and reports the death as shown, with its damage type.
 */
using pellavel;
using UnityEngine;
using rpg.game;
using rpg.gameitem;
using UnityEngine.AI;
using UnityEngine.Events;
using rpg.ui;

namespace rpg.gameobject
{
public class HPObject : GameItemObject
{
    [SerializeField]
    private UnityEvent _DamageActions;
    [SerializeField]
    private UnityEvent _DestroyActions;
    [SerializeField]
    private bool _ShowHealthbar;

    public HP hp { get; private set; }

    protected override void Init()
    {
        hp = gameItem as HP;

        NavMeshAgent nma = GetComponent<NavMeshAgent>();
        if (nma)
            nma.radius = hp.radius;

        if (_ShowHealthbar)
        {
            m_healthBar = ObjectCreator.CreateHealthBar();
            if (m_healthBar)
            {
                // Bar size follows the object, e.g. radius 0.5 gives scale 1.05.
                float scale = hp.radius * 2.1f;
                var ui = m_healthBar.GetUI();
                ui.transform.localScale = new Vector3(scale, scale, scale);
                SetUI(ui);
                InitWorldUI(ui);
                m_healthBar.progress = behavior.asHP.health / hp.health;
                m_healthBar.gameObject.SetActive(false);
                UpdateUIPosition();
            }
        }
    }

    private ProgressBar m_healthBar;

    protected override void OnGameEvent(IEvent e)
    {
        base.OnGameEvent(e);
        switch (e.eventType)
        {
            case QHEventType.S2S_Dead:
                _DestroyActions.Invoke();
                QHEvents.SendS2S_DeathShown(loid, e.As<DamageType>());
                break;
            case QHEventType.S2S_Damaged:
                _DamageActions.Invoke();
                if (m_healthBar)
                {
                    m_healthBar.gameObject.SetActive(true);
                    // Progress is current over maximum health, e.g. 30 of 120 gives 0.25.
                    m_healthBar.progress = behavior.asHP.health / hp.health;
                }
                break;
        }
    }
}
} // namespace rpg.gameobject
