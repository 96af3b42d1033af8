/*
 * Builds a dialog menu: on entry the node shows its own speech, then offers every connected option
 * whose speech is not yet passed. It also offers the exit option on slot SPEECH_EXIT when the exit
 * rule allows. DialogBranchSpeechNode is a speech whose speaker is always the hero.
 */
using rpg.game;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg.questsystem {
	public class DialogBranchSpeechNode : DialogSpeechNode {
		public override string nodeType {
			get {
				return "dialogBranchSpeechNode";
			}
		}

		public override bool hero {
			get {
				return true;
			}
		}
	}

	public class DialogBranchNode : DialogSpeechNode {

		public override string nodeType {
			get {
				return "dialogBranchNode";
			}
		}
		[DataMember]
		public bool exitAfterAll {
			get;
			set;
		}

		public const int SPEECH_COUNT	= 7;
		/// <summary>
		/// With seven slots and slot 3 as exit, SPEECH_MAX = 7 - 1 - 3 = 3.
		/// </summary>
		public const int SPEECH_MAX	= SPEECH_COUNT - 1 - SPEECH_EXIT;
		public const int SPEECH_EXIT	= 3;

		public DialogBranchNode() : base(1, SPEECH_COUNT) {
		}

		protected override bool OnEnter() {
			SendSpeech();
			var outNodesToPass = new List<int>();
			bool seenAny = false;
			bool seenAll = true;
			for (int i = 0; i < SPEECH_COUNT; ++i) {
				if (i == SPEECH_EXIT) {
					continue;
				}
				// Options may come through DialogBranchIfNode, whose GetSpeech picks a branch by
				// its condition or returns null.
				var node = GetSpeech(i);
				if (node == null) {
					continue;
				}
				bool passed = node.passed;
				seenAny |= passed;
				seenAll &= passed;
				if (!passed) {
					outNodesToPass.Add(i);
				}
			}
			// With exitAfterAll false the exit appears once any option is passed; with it true,
			// only after all are. For options 0, 1 and 2 with only 1 passed, the list is [0, 2, 3]
			// or [0, 2] respectively. With no options connected seenAll stays true, so the exit
			// shows only when exitAfterAll is set.
			if (((seenAny && !exitAfterAll) || (seenAll && exitAfterAll)) && GetSpeech(SPEECH_EXIT) != null) {
				outNodesToPass.Add(SPEECH_EXIT);
			}
			PassNode(outNodesToPass.ToArray());
			return true;
		}

		private DialogSpeechNode GetSpeech(int nodeIndex) {
			var dialogNode = GetOutNode<DialogSpeechProviderNode>(nodeIndex);
			if (dialogNode == null) {
				return null;
			}
			return dialogNode.GetSpeech();
		}
	}
}
