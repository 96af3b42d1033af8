/*
 * Base for components that need the Gameplay instance. Awake queues a game action that captures
 * the GameItem and calls SetGameplay, which stores Gameplay once and invokes OnSetGameplay.
 * Components that implement IUpdatable are added to Gameplay's update list. OnEnable and OnDisable
 * add and remove them from that list, and a flag keeps registration single.
 */
using UnityEngine;
using rpg.gameobject;
using rpg.gameitem;

namespace rpg
{
//-----------------------------------------------------------------------------
public abstract class GameplayObject : MonoBehaviour
{
    //-----------------------------------------------------------------------------
    public GameItem gameItem { get { return m_gameItem; } }
    protected Gameplay gameplay { get { return m_gameplay; } }

    //-----------------------------------------------------------------------------
    void Awake()
    { 
        // A null cast means the component is never registered for updates.
        m_updatable = this as IUpdatable;

        if (!m_gameplay)
        {
            var go = gameObject;

            Gameplay.PerformGameAction(g => {
                    // The object may be destroyed before the queued action runs; Unity's null
                    // check on go catches that.
                    if (!go)
                        return;

                    GameItemObject gpobj = GetComponent<GameItemObject>();

                    if (gpobj)
                        m_gameItem = gpobj.gameItem;

                    if (go)
                        SetGameplay(g);
                    });
        }
   }

    //-----------------------------------------------------------------------------
    protected virtual void OnEnable()
    {
        AddUpdatable();
    }

    //-----------------------------------------------------------------------------
    protected virtual void OnDisable()
    { 
        RemoveUpdatable();
    }

    //-----------------------------------------------------------------------------
    protected virtual void OnDestroy()
    {
        RemoveUpdatable();
    }

    //-----------------------------------------------------------------------------
    public void SetGameplay(Gameplay gameplay)
    {
        // Later calls are ignored, so the first Gameplay set is kept.
        if (m_gameplay)
            return;

        m_gameplay = gameplay;
        
        AddUpdatable();
        
        OnSetGameplay();
    }

    //-----------------------------------------------------------------------------
    protected void AddUpdatable()
    {
        // OnEnable before gameplay arrives does nothing here; SetGameplay registers later instead.
        if (!m_gameplay || m_updatableAdded || m_updatable == null)
            return;

        m_gameplay.AddUpdatable(m_updatable);
        m_updatableAdded = true;
    }

    //-----------------------------------------------------------------------------
    protected void RemoveUpdatable()
    {
        // The flag prevents a double removal when OnDisable is followed by OnDestroy.
        if (!m_gameplay || !m_updatableAdded)
            return;

        m_gameplay.RemoveUpdatable(m_updatable);
        m_updatableAdded = false;
    }

    //-----------------------------------------------------------------------------
    protected abstract void OnSetGameplay();

    //-----------------------------------------------------------------------------
    Gameplay          m_gameplay;
    GameItem          m_gameItem;
    IUpdatable        m_updatable;
    bool              m_updatableAdded;
}
//-----------------------------------------------------------------------------
} //namespace rpg
