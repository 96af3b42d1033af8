/*
 * Drives a level through startup over several frames. Init moves the state to BuildNavmesh. The
 * next Update instantiates location items, collects navmesh sources and starts an async bake.
 * Later Updates poll until the bake ends, then initialize item objects and switch to Game, where
 * ready becomes true.
 */
using UnityEngine;
using rpg.location;
using rpg.game;

namespace rpg
{
//-----------------------------------------------------------------------------
public class Level : LevelBase
{
	//-----------------------------------------------------------------------------	
    enum State
    {
        /// <summary>
        /// The default value, so Update does nothing and ready is false until Init runs.
        /// </summary>
        Initial,
        BuildNavmesh,
        WaitForNavMesh,
        Game,
    }

	//-----------------------------------------------------------------------------	
    [SerializeField] BoxCollider _MapRenderBound;
    [SerializeField] bool        _Dungeon;

    //=============================================================================
    State m_state;

    //=============================================================================
    public override bool ready
    {
        get
        {
            return m_state == State.Game;
        }
    }

    public override Bounds mapRenderBounds { get { return _MapRenderBound.bounds; } }
    public override bool dungeon { get { return _Dungeon; } }

    //-----------------------------------------------------------------------------	
    public override void Init()
    {
        base.Init();

        InitShaders(_Dungeon, Game.IsInteriorLevel(App.game.currentLocationID), App.game.storyComplete);
        m_state = State.BuildNavmesh;
    }

    //-----------------------------------------------------------------------------	
    protected override void Update()
    {
        base.Update();

        switch (m_state)
        {
            case State.BuildNavmesh:
            {
                // Items are instantiated before sources are collected so their geometry is
                // included.
                InstantiateLocationGameItems();
                CollectNavMeshSources();//from static gameobj and objs

                UpdateNavMeshAsync();
                m_state = State.WaitForNavMesh;
            }
            break;

            case State.WaitForNavMesh:
            {
                // Polled once per frame; item objects are initialized only after onRebakeNavmesh
                // goes false.
                if (!onRebakeNavmesh)       //building finished
                {
                    InitializeLocationGameItemObjects();

                    m_state = State.Game;
                }
            }
            break;
        }
    }
}
//-----------------------------------------------------------------------------
} //rpg
