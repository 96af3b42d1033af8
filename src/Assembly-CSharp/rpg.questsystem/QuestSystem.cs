/*
 * Holds a serialized array of quest nodes and drives the active ones through a NodeProcessor.
 * After deserialization, each node's stored input and output IDs are resolved to node references
 * within this graph. Init must run next. Without saved state it starts every node fresh and
 * activates the start nodes. With saved state it restores each node's state and reactivates the
 * saved current nodes, moving a node caught mid-dialog back to its dialog start when exactly one
 * start is found; it also adds start nodes not yet passed and subquests that still have active
 * nodes. GetState captures this back into a QuestSystemState.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;
using pellavel;

using Node = rpg.questsystem.Node;

namespace rpg.questsystem
{
	[DataContract]
	public class QuestSystem
	{
		/// <summary>
		/// Game queries handed to every node through Init; SetDummy makes every delegate return
		/// null, 0 or false.
		/// </summary>
		public class Callbacks
		{
			public GameMode gameMode;
			public Func<string, QuestSystem> loadQuestCallback;
			public Func<string, string> getVariable;
			public Func<string, int> getItemAmount;
			public Func<string, bool> isItemEquipped;
			public Func<string, string> getSMState;
			public Func<string, string, bool> inTrigger;
			public Func<string, Regex, bool> inTriggerRegex;
			public Func<string, bool> isAlive;
			public Func<string, bool> isInteracted;

			public void SetDummy()
			{
				loadQuestCallback = d => null;
				getVariable = d => null;
				getItemAmount = d => 0;
				isItemEquipped = d => false;
				getSMState = d => null;
				inTrigger = (string d, string d2) => false;
				inTriggerRegex = (string d, Regex d2) => false;
				isAlive = d => false;
				isInteracted = d => false;
			}
		}

		[DataMember]
		private Node[] m_nodes = new Node[0];

		private NodeProcessor m_currentNodes = new NodeProcessor();

		private Callbacks m_callbacks;

		public Node[] nodes 			{ get { return m_nodes; } }
		/// <summary>
		/// Counts only this graph's active nodes, not those inside subquests.
		/// </summary>
		public int currentNodeCount 	{ get { return m_currentNodes.m_currentNodes.Count; } }

		public QuestSystem () { rpg.game.AotHelper.EnsureList<Node>(); }

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			foreach (var node in m_nodes)
			{
				// IDs not found in this graph resolve to null, which leaves that slot empty.
				for (int i = 0; i < node.@in.Length; ++i)
				{
					var inNode = GetNode(node.@in[i]);
					node.SetIn(i, inNode);
				}
				for (int i = 0; i < node.@out.Length; ++i)
				{
					var outNode = GetNode(node.@out[i]);
					node.SetOut(i, outNode);
				}
			}
		}
		
		public QuestSystemState GetState()
		{
			QuestSystemState state = new QuestSystemState();
			state.nodeStates = new Dictionary<string, NodeState>(m_nodes.Length);
			foreach (Node node in m_nodes)
			{
				// Keyed by nodeID, so a repeated ID keeps only the last node's state.
				state.nodeStates[node.nodeID] = node.GetState();
			}
			var currentNodeIDs = new List<string>(m_currentNodes.m_currentNodes.Count);
			m_currentNodes.m_currentNodes.ForEach(node => currentNodeIDs.Add(node.nodeID));
			state.currentNodes = currentNodeIDs.ToArray();
			return state;
		}
		
		public void Init(QuestSystemState state, Callbacks callbacks, string path = null)
		{
			// Fresh start: only nodes whose nodeType is "startNode" become current.
			if (state == null)
			{
				m_currentNodes.m_currentNodes.Clear();
				m_nodes.ForEach(
					node =>
					{
						node.Init(null, callbacks, path);
						if (node.nodeType == "startNode")
						{
							m_currentNodes.m_currentNodes.Add(node);
						}
					}
				);
				return;
			}
			
			foreach (Node node in m_nodes)
			{
				NodeState nodeState;
				// A node with no saved entry gets a null state, so Init keeps its current passed
				// flag and nextNodes.
				state.nodeStates.TryGetValue(node.nodeID, out nodeState);
				node.Init(nodeState, callbacks, path);
			}
			int outputIndex = 0;
			foreach (string nodeID in state.currentNodes)
			{
				// Saved IDs that are no longer in the graph are skipped.
				Node node = GetNode(nodeID);
				if (node != null)
				{
					// если сохранен диалог не с первого узла
					if(node is DialogNode && !DialogNode.IsDialogStartNode(node))
					{
						LOG.Error ("detected save on dialog");
						var param = new FindStartNodeOfDialogParams();
						// Searches back through the inputs; when zero or several dialog starts are
						// found, the saved node itself is kept.
						FindStartNodeOfDialog(node, param);
						if (param.startNodes.Count != 1)
							LOG.Log (String.Format("unable to fix saved dialog. found {0} start nodes. current node {1}", param.startNodes.Count, node.nodeID));
						else
						{
							LOG.Log ("preplacing node " + node.nodeID + " with " + param.startNodes[0].nodeID);
							node = param.startNodes[0];
						}
					}
					m_currentNodes.AddCurrentNode(node, ref outputIndex);
				}
			}
			
			// Adds start nodes that are not yet passed, and subquest nodes whose nested system
			// still has active nodes, unless they are already current; the return skips the
			// subquest check for a start node it has just added.
			m_nodes.ForEach(node => {
				if(!node.passed && node.nodeType == "startNode" && !m_currentNodes.m_currentNodes.Contains(node))
				{
					m_currentNodes.m_currentNodes.Add(node);
					return;
				}
				if (node.nodeType == "subquestNode" && !m_currentNodes.m_currentNodes.Contains(node) && ((SubquestNode)node).questSystem.currentNodeCount > 0)
				{
					m_currentNodes.m_currentNodes.Add(node);
				}
			});
		}

		private class FindStartNodeOfDialogParams
		{
			// список найденных 'кандидатов' в начале диалога
			public List<Node> startNodes = new List<Node>();
			// список просмотренных узлов, чтобы случайно в цикле не увязнуть
			public HashSet<Node> seeingNodes = new HashSet<Node>();
		}

		/// <summary>
		/// Walks backwards through inNodes, following only dialog nodes, and stops a branch at its
		/// first dialog start. seeingNodes stops cycles. Example: for A(start) -&gt; B -&gt; C,
		/// starting from C it finds [A].
		/// </summary>
		private void FindStartNodeOfDialog(Node node, FindStartNodeOfDialogParams p)
		{
			// если это не диалговый узел, то проверить дальше не получится
			if (!(node is DialogNode))
				return;

			// если узел уже просмотрен, то дальше не приступаем, может быть только циклы
			if (p.seeingNodes.Contains(node))
				return;

			// сохраняем этот узел как уже посещенный
			p.seeingNodes.Add(node);

			// детектируем начало диалога
			if(DialogNode.IsDialogStartNode(node))
			{
				// если найден 'кандидат', то сохраняем его для последующей передачи
				p.startNodes.Add(node);
				return;
			}

			if(node.inNodes == null)
				return;

			// идем по списку входов, если вдруг диалог имеет разветвление входов
			foreach(var it in node.inNodes)
				FindStartNodeOfDialog(it, p);
		}

		public void Update(float dt)
		{
			m_currentNodes.Update(dt);
		}
		
		public Node GetNode(string id)
		{
			// Returns the first node with this ID, or null.
			return Array.Find(m_nodes, n => n.nodeID == id);
		}

		public Node GetNodeInChildren(string id)
		{
			// Depth-first search: each node here is checked before the search descends into its
			// subquest.
			foreach(var n in m_nodes)
			{
				if(n.nodeID == id)
					return n;

				var subquest = n as rpg.questsystem.SubquestNode;
				if(subquest != null)
				{
					var nn = subquest.questSystem.GetNodeInChildren(id);
					if(nn != null)
						return nn;
				}
			}
			return null;
		}

		public bool IsCurrentNode(Node node)
		{
			return m_currentNodes.IsCurrentNode(node);
		}

		public bool IsOnDialog()
		{
			var result = false;
			// True if any current node, including those in nested subquests, is a dialog node past
			// its start.
			ForeachCurrentNode(n => { 
				if(n is DialogNode && !DialogNode.IsDialogStartNode(n))
					result = true;
			});
			return result;
		}

		public void ForeachNode(Action<Node> pred)
		{
			// Visits each node and then the whole contents of its subquest before moving on to the
			// next sibling.
			foreach (var node in m_nodes)
			{
				pred(node);
				var subq = node as SubquestNode;
				if (subq != null && subq.questSystem != null)
					subq.questSystem.ForeachNode(pred);
			}
		}

		public void ForeachCurrentNode(Action<Node> pred)
		{
			foreach (Node node in m_currentNodes.m_currentNodes)
			{
				pred(node);
				var subq = node as SubquestNode;
				if (subq != null && subq.questSystem != null)
					subq.questSystem.ForeachCurrentNode(pred);
			}
		}

		public void ForeachNode<NodeType>(Action<NodeType> pred) where NodeType : Node
		{
			// Passes on only the nodes of the requested type, across all nested subquests.
			ForeachNode(n => { if(n is NodeType) pred(n as NodeType); });
		}
	}
}
