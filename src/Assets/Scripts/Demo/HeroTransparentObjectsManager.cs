/*
 * Fades the materials of map-render colliders that overlap capsules cast along the given segments,
 * making nearby geometry see-through for a while. Update first sweeps each segment and refreshes
 * or revives the tracked entry of every hit material carrying the hero-transparent keyword. It
 * then advances every entry through fade in, hold and fade out, writing the alpha to the shader.
 * Entries live in a list shared across calls, are found by material, and are dropped once fully
 * opaque.
 */
using System;
using System.Collections.Generic;
using pellavel;
using pellavel.utils;
using UnityEngine;
using Array = pellavel.utils.Array;



namespace rpg
{


	public class HeroTransparentObjectsManager
	{
		class Obj
		{
			public enum State
			{
				FadeIn,
				Transparent,
				FadeOut
			}

			public Material mat;
			public double heroBehindTime;
			public State state;
			public float fadeTime;

			public void SetAlpha( float alpha )
			{
				mat.SetFloat( "_HeroTransparentAlpha", alpha );
			}
		}



		/// <summary>
		/// Reused overlap buffer; hits beyond 32 in one capsule are not returned.
		/// </summary>
		Collider[] m_colliders = new Collider[ 32 ];
		List<Obj> m_objects = new List<Obj>( 32 );



		public void Update( List<Tuple<Vector3, Vector3>> rays )
		{
			var globalParams = GlobalParams.game;
			var heroCastRadius = globalParams.dungeonWallHeroCastRadius;
			var alphaMin = globalParams.dungeonWallMinAlpha;
			var fadingDelay = globalParams.dungeonWallFadeDelay;
			var fadingDuration = globalParams.dungeonWallFadeDuration;
			var mask = Layers.ToMask( Layers.mapRender );
			var gameTime = pellavel.GameTime.gameTime;

			foreach ( var r in rays ) {
				var num = Physics.OverlapCapsuleNonAlloc( r.Item1, r.Item2, heroCastRadius, m_colliders, mask );
				for ( int i = 0; i < num; i++ ) {
					var collider = m_colliders[ i ];
					var renderer = collider.GetComponent<Renderer>();
					if ( !renderer )
						continue;

					foreach ( var mat in renderer.materials ) {
						if ( !mat.IsKeywordEnabled( "PELLAVEL_HEROTRANSPARENT_ON" ) )
							continue;

						var obj = GetObj( mat );
						obj.heroBehindTime = gameTime;
						if ( obj.state != Obj.State.FadeOut )
							continue;

						// Reverses a fade out from the same alpha. With duration 1 and fadeTime
						// 0.3, fade in resumes at 0.7, and both give alpha 0.3 + 0.7 × min.
						obj.fadeTime = fadingDuration - obj.fadeTime;
						obj.state = Obj.State.FadeIn;
					}
				}
			}

			var deltaTime = pellavel.GameTime.gameDeltaTime;
			for ( int i = m_objects.Count - 1; i >= 0; i-- ) {
				var obj = m_objects[ i ];
				switch ( obj.state ) {
				case Obj.State.FadeIn:
					obj.fadeTime += deltaTime;
					obj.SetAlpha( Mathf.Lerp( 1, alphaMin, obj.fadeTime / fadingDuration ) );
					if ( obj.fadeTime < fadingDuration )
						continue;

					obj.state = Obj.State.Transparent;
					break;

				case Obj.State.Transparent:
					// Stays transparent until no sweep has hit the object for longer than the fade
					// delay.
					if ( gameTime - obj.heroBehindTime <= fadingDelay )
						continue;

					obj.state = Obj.State.FadeOut;
					obj.fadeTime = 0;
					break;

				case Obj.State.FadeOut:
					obj.fadeTime += deltaTime;
					obj.SetAlpha( Mathf.Lerp( alphaMin, 1, obj.fadeTime / fadingDuration ) );
					if ( obj.fadeTime < fadingDuration )
						continue;

					Array.UnstableRemoveAt( m_objects, i );
					break;
				}
			}
		}

		/// <summary>
		/// A new entry starts in FadeIn, the enum's first value, with fadeTime 0.
		/// </summary>
		Obj GetObj( Material m )
		{
			foreach ( var o in m_objects ) {
				if ( o.mat == m )
					return o;
			}

			var result = new Obj();
			result.mat = m;
			m_objects.Add( result );
			return result;
		}
	}
}
