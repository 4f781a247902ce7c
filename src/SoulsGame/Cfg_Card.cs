/*
 * Holds card configs as a serialized array and serves lookups by id and by space-separated tags
 * through a hashtable built lazily from that array. ReloadFromFile merges file records into the
 * array and fills default name and description keys. The hashtable is built once, on the first
 * lookup, and neither ReloadFromFile nor ResetTable rebuilds it, so array changes reach lookups
 * only when made before that first call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using JsonFx.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using Sirenix.OdinInspector;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
namespace SoulsGame
{
	[CreateAssetMenu(menuName = "Cfg/Cfg_Card")]
	public class Cfg_Card : ScriptableObject , IPoolable
	{
		private static Cfg_Card _inst;
		[SerializeField] private Save_Card[] _initCards;
		
		private Hashtable _bufCards;
		
		private void EnsureBufCards()
		{
			if (_bufCards == null)
			{
				_bufCards = new Hashtable(128);
				foreach (var val in _initCards)
				{
					// Keyed by id; if two entries share an id, the later one wins.
					_bufCards[val._cardSkill.id] = val;
				}
			}
		}
		[Button]
		public void ReloadFromFile()
		{
			var cfgs = ResourceLoader.LoadFromFile<Save_Card[]>(ResourcePaths.BasePath+"/cardSkills", false);
			if (cfgs == null)
			{
					UnityEngine.Debug.LogError("cfg file error");
					return;
			}
			foreach (var card in cfgs)
			{
				var matcher = new CardMatcher();
				matcher.cfg = card;
				// Records with an empty id are dropped; for id "fire", an empty name becomes
				// "fire_name" and an empty desc becomes "fire_desc".
				if (!UnityExtensions.IsEmpty(matcher.cfg._cardSkill.id))
				{
					if (UnityExtensions.IsEmpty(matcher.cfg._name))
						matcher.cfg._name =
							matcher.cfg._cardSkill.id + "_name";
					if (UnityExtensions.IsEmpty(
						    matcher.cfg._cardSkill.desc))
						matcher.cfg._cardSkill.desc =
							matcher.cfg._cardSkill.id + "_desc";
					// An existing entry with the same id is replaced in place and keeps its
					// position; otherwise the record is appended.
					var (select, index) = UnityExtensions.FindWithIndex(_initCards,
						matcher.eq);
					if (select != null)
					{
						_initCards[index] = matcher.cfg;
					}
					else
						_initCards = UnityExtensions.Append(_initCards, matcher.cfg);
				}
			}
		}
		/// <summary>
		/// Loaded from Resources by class name on first access; if no asset is found, _inst stays
		/// null and the next access loads again.
		/// </summary>
		public static Cfg_Card Inst => 
			 _inst == null
			? _inst = Resources.Load<Cfg_Card>(typeof(Cfg_Card).Name)
			: _inst;
		public Save_Card FindCardById(string RunPending)
		{
			EnsureBufCards();
			// Unknown ids return null.
			return _bufCards[RunPending] as Save_Card;
		}
		public List<Save_Card> FilterCardsByTag(string tag, bool IncludeAll = false)
		{
			EnsureBufCards();
			var list = new List<Save_Card>(16);
			foreach (DictionaryEntry item in _bufCards)
			{
				var cardSkill = item.Value as Save_Card;
				// An empty tag skips filtering and returns every card; otherwise IncludeAll false
				// needs any one token of tag, true needs all of them.
				if (UnityExtensions.HasText(tag))
				{
					if (!IncludeAll)
					{
						if (!UnityExtensions.ContainsAnyToken(cardSkill._cardSkill.tag,
							tag, ' ')) continue;
					}
					else
					{
						if (!UnityExtensions.ContainsAllTokens(cardSkill._cardSkill.tag,
							tag, ' ')) continue;
					}
				}
				
			    list.Add(cardSkill);
			}
			
			return list;
		}
		[Button]
		public void ResetTable()
		{
			_initCards = new Save_Card[0];
		}
		public Save_Card iiiiiiiijjijijiijijijjiijjiiijjijjjijjijijijiii(string id)
		{
			return FindCardById(id);
		}
		public List<Save_Card> iijiijjijjjiiiijjiiiijiijijiijiiiijjiijjjiiijij(string tag, bool IncludeAll = false)
		{
			return FilterCardsByTag(tag, IncludeAll);
		}
		private sealed class CardMatcher
		{
			public Save_Card cfg;
			internal bool eq(Save_Card val)
			{
				return val._cardSkill.id == cfg._cardSkill.id;
			}
		}
	}
}
