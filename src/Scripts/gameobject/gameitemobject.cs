/*
 * Binds a scene object to its location object through a loid and keeps a static registry from loid
 * to instance. InitGameItemObject stores the item and loid; Initialize copies item, behavior and
 * master state from the location object, subscribes to events sent to that loid, places the
 * transform and builds a SceneTarget when the behavior is an ITarget. CallInit then runs the
 * subclass Init once, as soon as the object is both initialized and active, which OnEnable
 * retries. An optional world-space UI follows the object's visibility, and OnDestroy undoes the
 * subscription, registration and UI of an initialized object.
 */
using rpg.game;
using rpg.gameitem;
using rpg.location;
using System;
using System.Collections.Generic;
using pellavel;
using pellavel.unity;
using UnityEngine;
using UnityEngine.AI;

namespace rpg.gameobject
{
[SelectionBase, RequireComponent(typeof(SceneUID))]
public class GameItemObject : MonoBehaviour
{
    [SerializeField]
    private string _ItemID;
    public string itemID { get { return _ItemID; } }
    [SerializeField]
    private bool _OmitRegeneration;
    public bool omitRegeneration { get { return _OmitRegeneration; } }

    public SceneTarget sceneTarget { get; private set; }
    public ILocationObject locationObject { get; private set; }
    public GameItem gameItem { get; private set; }
    public Behavior behavior { get; private set; }

    public bool initialized { get; private set; }

    protected bool isMaster { get; private set; }
    protected Transform uiPoint { get; set; }

    private string m_loid;
    private Location m_location;

    private static Dictionary<string, GameItemObject> m_allGIOs = new Dictionary<string, GameItemObject>(500);

    /// <summary>
    /// Unlike the overload below, this passes loid straight to the dictionary, so it needs a
    /// non-null loid; a missing entry or one of another type gives null.
    /// </summary>
    public static T GetByLOID<T>(string loid) where T : GameItemObject
    {
        GameItemObject go;
        m_allGIOs.TryGetValue(loid, out go);
        return go as T;
    }

    public static GameItemObject GetByLOID(string loid)
    {
        if (string.IsNullOrEmpty(loid))
            return null;
        GameItemObject go;
        m_allGIOs.TryGetValue(loid, out go);
        return go;
    }

    public static void Foreach(Action<KeyValuePair<string, GameItemObject>> a)
    {
        m_allGIOs.ForEach(a);
    }

    public static void Clear()
    {
        m_allGIOs.Clear();
    }

    protected virtual void OnEnable()
    {
        CallInit();
        if (m_uiShown)
            ShowUI(m_uiShown);
    }

    /// <summary>
    /// Only hides the UI; m_uiShown is kept so OnEnable can restore it.
    /// </summary>
    protected virtual void OnDisable()
    {
        if (m_ui)
            m_ui.gameObject.SetActive(false);
    }

    void Initialize()
    {
        if (initialized)
            return;
        ILocationObject lo = App.game.location.GetObject(loid);
        if (lo == null)
            return;

        // A game item set earlier by InitGameItemObject or SetGameItem takes precedence over the
        // location object's.
        if (!gameItem)
        {
            gameItem = lo.gameItem;
            if (!gameItem)
                return;
        }

        locationObject = lo;
        behavior = lo.behavior;
        isMaster = App.isMaster;

        GameEvents.SubscribeForReceiver(loid, this, delegate(GameItemObject me, IEvent e)
        {
            me.OnGameEvent(e);
        });

        NavMeshAgent agent = GetComponent<NavMeshAgent>();
        Vector3 p = lo.transform.position.asVector;
        // An enabled agent on an active object is moved with Warp so the agent's own position
        // follows; otherwise the transform is set directly.
        if (agent && agent.enabled && gameObject.activeInHierarchy)
            agent.Warp(p);
        else
            transform.position = p;
        transform.rotation = lo.transform.rotation.asQuaternion;

        ITarget t = behavior as ITarget;
        if (t != null)
        {
            sceneTarget = new SceneTarget(t, lo, this);
        }

        m_location = App.game.GetCurrentLocation();
	    initialized = true;
        // Runs after initialized is set: activating here fires OnEnable, which calls CallInit and
        // so Init; the later CallInit in InitGameItemObject is then a no-op because of
        // m_initCalled.
        if (lo.active != gameObject.activeSelf)
            gameObject.SetActive(lo.active);
    }

    public void InitGameItemObject(GameItem gi, string loid)
    {
        if (initialized)
        {
		    LOG.Error("GameItemObject.InitGameItemObject: game item object", gameItem, " already initialized");
            return;
        }

        // The loid may be set beforehand with SetLOID, but only to the same value.
        if (!string.IsNullOrEmpty(m_loid) && m_loid != loid)
        {
            LOG.Error("GameItemObject.InitGameItemObject: already has loid ", m_loid, ". new loid=", loid);
            return;
        }

        gameItem = gi;
        m_loid = loid;
        Initialize();
        CallInit();
        // Registered after Init, replacing any earlier entry with the same loid.
        m_allGIOs[loid] = this;
        if (App.isCoop)
            App.coop.InitGameItemObject(this);
    }

    public void SetGameItem(GameItem gi)
    {
        gameItem = gi;
    }

    public void SetLOID(string loid)
    {
        if (initialized)
        {
            LOG.Error("GameItemObject.SetLOID: game item object", gameItem, " already initialized");
            return;
        }

        if (!string.IsNullOrEmpty(m_loid))
        {
            LOG.Error("GameItemObject.SetLOID: ", gameItem, " already has loid ", m_loid, ". new loid=", loid);
            return;
        }

        m_loid = loid;
    }

    public virtual void UpdatePosition(bool force = false)
    {
        if (!initialized)
            return;
        m_location.SetObjectState_Transform(loid, new Transformation(transform), force);
        UpdateUIPosition();
    }

    protected void UpdateUIPosition()
    {
        if (m_ui)
            m_ui.position = uiPoint ? uiPoint.position : transform.position;
    }

    public String loid
    {
        get
        {
            // Without a loid set explicitly, the required SceneUID component supplies it, read on
            // first use.
            if (m_loid == null)
                m_loid = GetComponent<SceneUID>().sceneUID;
            return m_loid;
        }
    }

    private RectTransform m_ui;
    private bool m_uiShown;

    public void ShowUI(bool show)
    {
        // The wanted state is stored even with no UI yet, so later OnEnable calls apply it.
        m_uiShown = show;
        if (!m_ui)
            return;
        if (show)
            UpdateUIPosition();
        m_ui.gameObject.SetActive(show);
    }

    protected RectTransform ui
    {
        get { return m_ui; }
    }

    protected void SetUI(RectTransform ui)
    {
        m_ui = ui;
    }

    protected void InitWorldUI(RectTransform ui, int order = 0)
    {
        if (!ui)
            return;
        Gameplay.PerformGameAction(delegate(Gameplay gameplay)
        {
            // The work is deferred, so the UI may already be destroyed when it runs.
            if (!ui)
                return;
            gameplay.InitWorldUI(ui);
            Canvas uiCanvas = ui.GetComponentInChildren<Canvas>();
            if (uiCanvas)
            {
                // Shifts the canvas order relative to its current value, e.g. 5 with order 2
                // becomes 7.
                uiCanvas.sortingOrder += order;
                uiCanvas.overrideSorting = true;
            }
            if (!gameObject.activeSelf)
                ui.gameObject.SetActive(false);
        } );
    }

    protected void DestroyUI()
    {
        if (m_ui)
            Destroy(m_ui.gameObject);
    }

    protected virtual void OnDestroy()
    {
        if (!initialized)
            return;
        GameEvents.Unsubscribe(this);
        m_allGIOs.Remove(loid);
        if (App.isCoop)
            App.coop.DeinitGameItemObject(this);
        DestroyUI();
    }

    protected virtual void OnGameEvent(IEvent e)
    {
        switch (e.eventType)
        {
            case QHEventType.M2A_Transform:
                {
                    var tr = e.As<Transformation>();
                    transform.position = tr.position.asVector;
                    transform.rotation = tr.rotation.asQuaternion;
                }
                break;
            case QHEventType.M2A_Activate:
                bool active = (bool)e.data;
                gameObject.SetActive(active);
                // Deactivation always hides the UI; activation shows it only if ShowUI last asked
                // for it.
                if (ui && (!active || m_uiShown))
                    ui.gameObject.SetActive(active);
                break;
        }
    }

    private bool m_initCalled;

    private void CallInit()
    {
        // Init runs at most once per component, and only when initialized and active.
        if (!initialized || m_initCalled || !gameObject.activeSelf)
            return;
        m_initCalled = true;
        Init();
    }

    protected virtual void Init()
    {

    }
}
} // namespace rpg.gameobject
