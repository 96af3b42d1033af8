/*
 * A MonoBehaviour whose public methods each take at most one argument and give scene content
 * one-call access to engine actions: effects, spawning items at this object's transform,
 * destruction, sound and music, navmesh movement, client and quest events, scene loads, and
 * opening web or mail links. Most methods forward straight to a static service. The only state is
 * a pending parameter: one setter stores it, and the next client-event send uses it and then
 * clears it. External links go through the private OpenURL, except the overlay page and the
 * store-review request.
 */
using UnityEngine;
using rpg.gameitem;
using rpg.location;
using rpg.game;
using rpg.gameobject;
using Hero = rpg.gameobject.Hero;
using rpg.ui;
using pellavel;
using pellavel.unity;

namespace rpg
{
	public class ActionHelper : MonoBehaviour
	{
		/// <summary>
		/// Parameter for the next SendClientEvent; it is null until a value is set and again after
		/// each send.
		/// </summary>
		private string m_param;
		
		public void SetAlphaForChildren(float alpha)
		{
			// Affects every active Graphic on this object and its children; only alpha changes, so
			// a colour of (1, 0.5, 0, 1) with alpha 0.3 becomes (1, 0.5, 0, 0.3).
			this.GetComponentsInChildren<UnityEngine.UI.Graphic>().ForEach(
				(UnityEngine.UI.Graphic g) => {
					Color color = g.color;
					// Color is a struct, so the edited copy must be assigned back to take effect.
					g.color = new Color(
						color.r, color.g, color.b, alpha);
				});
		}
		
		public void CreateEffect(AutoEffect effect)
		{
			AutoEffect.Create(effect, transform);
		}
		
		public void CreateEffectLocal(AutoEffect effect)
		{
			AutoEffect.CreateParented(effect, transform);
		}

		public void CreateEffect(AutoEffectRPG effect)
		{
			AutoEffectRPG.Create(effect, transform);
		}

		public void CreateGameItem(string itemID)
		{
			GameItem item = GameItemManager.CreateGameItem(itemID);
			// An ID that yields no item ends the call before anything is placed.
			if (!item)
				return;

			// Places the item in the current location at this object's transform; a null result
			// means nothing was added, so no event is sent.
			ILocationObject locObj = App.game.GetCurrentLocation().AddRuntimeObject(item, new Transformation(transform));
			if (locObj == null)
				return;

			QHEvents.SendM2A_GameItemAdded(
				QHEvents.GameItemAddedParams.Create(item, locObj.loid, locObj.transform.position));
		}

		public void Destroy()
		{
			ObjectHelper.Destroy(this);
		}
		
		public void Destroy(float delay)
		{
			ObjectHelper.Destroy(this, delay);
		}
		
		public void Destroy(GameObject go)
		{
			if (go)
				ObjectHelper.Destroy(go);
		}
		
		public void Play3DSound(AudioClip clip)
		{
			Sound.PlaySoundAtPoint(clip, transform.position, 0f, false);
		}
		
		public void PlayMusic(AudioClip music)
		{
			MusicManager.PlayMusic(music, 1.0f, 1.0f);
		}
		
		public void OverrideLightsPoint(Transform point)
		{
			// Searches the scene for a Gameplay instance on every call.
			FindObjectOfType<Gameplay>().OverrideLightsPoint(point);
		}

		public void BuildNavigation_Vertical(GameObject go)
		{
			NavigationBuilder.Create(go).BuildNavigation(
				NavigationBuilder.NavigationMode.Vertical);
		}

		public void SetClientEventParam(string param)
		{
			m_param = param;
		}

		public void SendClientEvent(string eventName)
		{
			ClientEvents.SendEvent(eventName, m_param);
			// Clearing ties the parameter to one event: after SetClientEventParam("x"), the first
			// send carries "x" and a second send carries null.
			m_param = null;
		}

		public void SendQuestEvent(string eventName)
		{
			QHEvents.SendM2M_QuestEvent(eventName);
		}

		public void Path_MoveToPoint(Transform t)
		{
			UnityEngine.AI.NavMeshAgent agent = GetComponent< UnityEngine.AI.NavMeshAgent >();
			if (!agent)
				return;

			UnityEngine.AI.NavMeshPath path = new UnityEngine.AI.NavMeshPath();
			// If no path to the target can be computed, the agent keeps its current path and
			// state.
			if (!agent.CalculatePath(t.position, path))
				return;

			agent.SetPath(path);
			// Resumes the agent in case it was stopped, so the new path is followed at once.
			agent.isStopped = false;
		}

		public void LoadTutorial()
		{
			App.LoadTutorial();
		}

		public void LoadTavern()
		{
			App.LoadTavern(true);
		}

		public void GetUpHero()
		{
			GameItemObject.GetByLOID< Hero >(App.game.firstHeroID).GetUp();
		}

		public void SendGameEvent_Damage(float damage)
		{
			GameItemObject target = GetComponent< GameItemObject >();
			// Objects without a GameItemObject send nothing; the hit has no source and uses the
			// plain hit damage type.
			if (target)
				QHEvents.SendA2A_Hit(null, new QHEvents.HitParams() { target = target.loid, damage = damage, damageType = DamageType.Hit });
		}

		public void SelectControl(UnityEngine.UI.Selectable s)
		{
			UI.Select(s);
		}

		public void OpenAchievements()
		{
			GameHelpers.OpenAchievements();
		}

		public void OpenQuestHunterSite()
		{
			OpenURL("http://studio.example/questhunter");
		}

		public void OpenQuestHunterSubscribeForNews()
		{
			OpenURL("http://studio.example/questhunter/#getnews");
		}

		public void OpenQuestHunterNews()
		{
			OpenURL ("http://steamcommunity.com/app/STEAM_APP_ID/allnews/");
		}

		public void OpenQuestHunterForum()
		{
			OpenURL ("http://steamcommunity.com/app/STEAM_APP_ID/discussions/");
		}

		public void OpenQuestHunterStore()
		{
			OpenURL("http://store.steampowered.com/app/STEAM_APP_ID");
		}

		public void OpenQuestHunterSteamPage()
		{
			// Opens the page in the Steam overlay rather than through OpenURL.
			Steamworks.SteamFriends.ActivateGameOverlayToWebPage(
				"http://store.steampowered.com/app/STEAM_APP_ID", Steamworks.EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
		}

		public void OpenQuestHunterRateUsPage()
		{
            pellavel.utils.PlatformStore.RequestStoreReview();
		}

		public void OpenQuestHunterPromoPage()
		{
			OpenURL("http://studio.example/spreadtheword/");
		}

		public void OpenjalroDexSite()
		{
			OpenURL("http://studio.example");
		}

		public void OpenjalroDexVKPage()
		{
			OpenURL("https://vk.com/examplestudio");
		}

		public void OpenjalroDexFacebookPage()
		{
			OpenURL("https://www.facebook.com/examplestudio");
		}

		public void OpenjalroDexInstagramPage()
		{
			OpenURL("https://www.instagram.com/examplestudio/");
		}

		public void OpenjalroDexTwitterPage()
		{
			OpenURL("https://twitter.com/examplestudio");
		}

		public void OpenjalroDexYouTubePage()
		{
			OpenURL("https://www.youtube.com/user/examplestudio");
		}

		public void OpenjalroDexDiscord()
		{
			OpenURL("https://discord.gg/INVITE_CODE");
		}

		public void OpenjalroDexPrivacy()
		{
			OpenURL("http://studio.example/privacy/");
		}

		public void OpenjalroDexTerms()
		{
			OpenURL("http://studio.example/terms/");
		}

		public void OpenUrl(string url)
		{
			// Caller-supplied URLs are escaped before opening; the fixed links above are passed
			// unchanged.
			OpenURL (pellavel.Url.EscapeURL ( url ));
		}

		public void MailUs()
		{
			string GAME_TITLE = "Quest Hunter";
			string TO = "support@studio.example";
			// Only the subject is escaped; the recipient address is inserted as is.
			GAME_TITLE = pellavel.Url.EscapeURL ( GAME_TITLE );
			OpenURL (string.Format ("mailto:{0}?subject={1}", TO, GAME_TITLE));
		}

		private void OpenURL(string url)
		{
			pellavel.Url.Open (url);
		}
	}
}
