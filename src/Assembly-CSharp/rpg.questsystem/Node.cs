/*
 * Defines the abstract base for quest graph nodes: each node has fixed-size arrays of input and
 * output neighbours, a saved passed flag, and the indices of the outputs to follow next.
 * Serialization writes neighbours only as ID arrays, which are filled just before writing. After
 * reading, the owning graph must turn those IDs back into nodes through SetIn and SetOut. At
 * runtime a node gets Init, then Enter, then Update on each tick until Update returns true, then
 * Leave; subclasses hook into each step through the On* virtuals and finish by calling PassNode.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using QuestSystem = rpg.questsystem.QuestSystem;

namespace rpg.questsystem
{
	[DataContract]
	public abstract class Node
	{
		public abstract string nodeType { get; }

		[DataMember]
		public string nodeID { get; private set; }

		[DataMember]
		public string[] @in   { get; private set; }

		[DataMember]
		public string[] @out  { get; private set; }

		public bool passed	 { get; private set;	}

		[OnSerializing]
		void OnSerializing(StreamingContext context)
		{
			// Turns live neighbour references into their IDs so only IDs reach the serialized
			// form; an empty slot stays null.
			@in = GetNodes(m_inNodes);
			@out = GetNodes(m_outNodes);
		}

		[OnDeserialized]
		void _OnDeserialized(StreamingContext context)
		{
			OnDeserialized();
		}

		protected QuestSystem.Callbacks callbacks { get; private set; }
		protected string path { get; private set; }

		private static readonly Node[] NO_NODES = new Node[0];

		private Node[] m_inNodes 	= NO_NODES;
		private Node[] m_outNodes 	= NO_NODES;

		public Node[] inNodes		{ get { return m_inNodes; } }
		public Node[] outNodes 		{ get { return m_outNodes; } }

		public int[] nextNodes { get; set; }

		/// <summary>
		/// True when there are no output slots or every slot is null, so outputs [null, null] count
		/// as terminal.
		/// </summary>
		public bool terminal { get {

			if(m_outNodes.Length == 0)
				return true;

			return Array.Find<Node>(m_outNodes, n=>n != null) == null;
		} }

		public T GetInNode<T>(int index) where T : Node
		{
			// An index out of range and a node of another type both give null.
			return index < 0 || index >= m_inNodes.Length ? null : m_inNodes[index] as T;
		}

		public T GetOutNode<T>(int index) where T : Node
		{
			return index < 0 || index >= m_outNodes.Length ? null : m_outNodes[index] as T;
		}

		protected Node(int inputCount, int outputCount)
		{
			m_inNodes = new Node[inputCount];
			m_outNodes = new Node[outputCount];
		}

		public bool Enter()
		{
			// Clears the flag left by an earlier PassNode, so a node that is entered again runs
			// OnUpdate again.
			m_leaveOnUpdate = false;
			return OnEnter();
		}

		public bool Update(float dt)
		{
			// Once PassNode has run, Update reports completion without calling OnUpdate.
			if (m_leaveOnUpdate) 
				return true;
			
			return OnUpdate(dt);
		}

		public void Leave()
		{
			OnLeave();
		}

		public NodeState GetState()
		{ 
			NodeState state = null;
			GetState(ref state);
			return state;
		}
				
		public virtual void Init(NodeState state, QuestSystem.Callbacks callbacks, string path)
		{
			this.callbacks = callbacks;
			this.path      = path;
			// With no saved state, passed and nextNodes keep their current values.
			if (state != null)
			{
				passed     = state.passed;
				nextNodes  = state.next;
			}
			OnInit(state);
		}

		protected virtual void GetState(ref NodeState state)
		{
			if(state == null)
				state = new NodeState();
			
			state.passed    = passed;
			state.next      = nextNodes;
		}

		protected void PassNode()
		{
			// проверка на совпадение списка узлов, через какие нужно перейти ...

			// если этот узел уже был пройден
			if(passed)
			{
				// проверяем, что сохраненный в этом узле список 'следующий' совпадает 
				// с требуемым для перехода. Если совпадает, просто идем туда. Ну вдруг хотим.

				// проверяем, что список совпадает с ожидаемым
				var match = true;
				// n walks the output slots and o walks the saved nextNodes; each non-null slot
				// must appear next in nextNodes. Example: outputs [A, null, B] match saved [0, 2],
				// while saved [2] fails at n = 0.
				for(int n = 0, o = 0; n < m_outNodes.Length; n++)
				{
					// если выходной узел не null
					if(m_outNodes[n] != null)
					{
						// а этот выходной узел не во входном списке, то двигаемся дальше без проверки списка с узлами
						if(o >= nextNodes.Length || nextNodes[o] != n) { match = false; break; }
						o++; // перешли к следующему в списке входных узлов
					}
				}

				if(match)
				{
					// текущий список совпадает с ранее сохраненным
					PassNode(nextNodes);
					return;
				}
			}

			// об остальых случаях, просто переходим ко всем узлам
			var next = new List<int>(m_outNodes.Length);
			for(int n = 0; n < m_outNodes.Length; n++)
			{
				if (m_outNodes[n] != null)
				{
					next.Add(n);
				}
			}
			PassNode(next.ToArray());
		}

		/// <summary>
		/// Marks the node passed, stores the chosen output indices and makes the next Update return
		/// true.
		/// </summary>
		protected void PassNode(params int[] _nextNodes)
		{
			passed = true;
			m_leaveOnUpdate = true;
			nextNodes = _nextNodes;
		}

		protected string MakePath(string subpath)
		{
			return pellavel.utils.Path.MakePath (this.path, subpath, '.');
		}

		protected virtual void OnDeserialized()
		{
		}

		protected virtual void OnInit(NodeState state)
		{
		}

		protected virtual bool OnEnter()
		{
			return true;
		}

		protected virtual bool OnUpdate(float dt)
		{
			return false;
		}

		protected virtual void OnLeave()
		{
		}

		public void SetIn(int index, Node node)
		{
			if(index < 0 || index >= m_inNodes.Length)
				return;

			m_inNodes[index] = node;
		}

		public void SetOut(int index, Node node)
		{
			if(index < 0 || index >= m_outNodes.Length)
				return;

			m_outNodes[index] = node;
		}

		private string[] GetNodes(Node[] nodes)
		{
			string[] ids = new string[nodes.Length];
			for (int i = 0; i < ids.Length; ++i)
			{
				ids[i] = nodes[i] != null ? nodes[i].nodeID :  null;
			}
			return ids;
		}

		/// <summary>
		/// Set by PassNode and cleared by Enter; when true, Update skips OnUpdate.
		/// </summary>
		private bool m_leaveOnUpdate;
	}
}
