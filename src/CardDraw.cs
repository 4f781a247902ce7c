public static partial class CardDraw {
	private	static	object[]		SavedLvData;
	private	static	object[]		BaseLvData;
	private	static	int				RewardDay;
	private	static	bool			RareTakenToday;
	private	static	bool			LeaderTakenToday;
	private	const	string			ActionCueList =
		"enter Start~2, enterBad Dying turn~2, atk Weak attack~5, " +
		"atkL Medium attack~5, atkSA Strong attack~5, hit Damage~5, " +
		"hitL Large damage~5, die Unable to fight~2, cheer Victory~2, " +
		"select Choice~2, thanks Thank you~2, lvUp growth_Level up~2";
	private	static	System.Collections.IEnumerator	
	pendingRoutine;
	
	/// <summary>
	/// Adding 1 per call keeps every returned value above the one before it. If the clock reading
	/// moves backward, the reset branch is skipped and counting simply continues from the last
	/// value. Trace: at tick 100 two calls give 100 and 101. A third call at tick 101 gives 102,
	/// because 101 is not past 101. Only a reading of 103 or later resets the offset.
	/// </summary>
	public	static	long NextUniqueTicks() {
		long now	= System.DateTime.Now.Ticks;
		// Within one clock tick, each call adds 1. At tick T the first call returns T and the
		// second returns T + 1; a tick past the last returned value resets the offset.
		if(now > LastTicks + TickOffset) {
			LastTicks = now;
			// Starting the offset at -1 makes the shared increment below bring it to 0, so the
			// first call after a reset returns the clock reading itself.
			TickOffset	= -1;
		}
		TickOffset	+= 1;
		
		return	LastTicks + TickOffset;
	}
	
	/// <summary>
	/// A cell blocks movement when its grid type, or the type of whatever occupies it, is non-empty
	/// and is not found inside the allowed string. The check is a substring search, so one string
	/// can list several types. With the empty defaults, only cells with no type and no typed
	/// occupant pass.
	/// </summary>
	public	static	bool IsPassable
	(this SoulsGame.Game_RoomGrid grid
			, string allowedGridTypes = ""
			, string allowedMiscTypes = "") {
		string gridType = grid.rGrid.rType;
		if(		UnityExtensions
				.HasText(gridType)
			&&	!allowedGridTypes
					.Contains(gridType)) {
			return	false;
		}
		
		// A cell with no occupant is judged on its grid type alone.
		if(grid.rMisc != null) {
			string miscType = grid
					.rMisc.rType;
			if(		UnityExtensions
					.HasText(miscType)
				&&	!allowedMiscTypes
						.Contains(miscType)
			) {
				return	false;
			}
		}
		
		return	true;
	}
	
	public	static	bool IsPassable
	(this UnityEngine.Vector3 position
			, string allowedGridTypes = ""
			, string allowedMiscTypes = "") {
		// A position that maps to no cell counts as blocked, not as open ground.
		SoulsGame.Game_RoomGrid grid = SoulsGame.GameFlow
				.CameraBounds
				.GetGridAt(
						position
				);
		if(grid == null) {
			return	false;
		}
		
		return	grid.IsPassable(
			allowedGridTypes
		,	allowedMiscTypes
		);
	}
	
	/// <summary>
	/// Samples only the four corners of a square of half-size extent around the center. It stops at
	/// the first blocked corner. The two-argument Vector3 constructor leaves z at 0, so every
	/// corner keeps the center's z.
	/// </summary>
	public	static	bool IsAreaPassable
	(this UnityEngine.Vector3 center
	, float extent
	
	, string allowedGridTypes = ""
	, string allowedMiscTypes = ""
	) {
		if(	
			!IsPassable
			(center
					+ new UnityEngine.Vector3(-extent
							,extent)	
			,	allowedGridTypes
			,	allowedMiscTypes
			)
		) {
			return	false;
		}
		
		if(	
			!IsPassable
			(center
					+ new UnityEngine.Vector3(extent
							,extent)	
			,	allowedGridTypes
			,	allowedMiscTypes
			)
		) {
			return	false;
		}
		
		if(	
			!IsPassable
			(center
					+ new UnityEngine.Vector3(extent
							,-extent)	
			,	allowedGridTypes
			,	allowedMiscTypes
			)
		) {
			return	false;
		}
		
		if(	
			!IsPassable
			(center
					+ new UnityEngine.Vector3(-extent
							,-extent)	
			,	allowedGridTypes
			,	allowedMiscTypes
			)
		) {
			return	false;
		}
		
		return	true;
	}

	public	static
	System.Collections.Generic.List<System.ValueTuple<UnityEngine.GameObject
		, UnityEngine.Vector3>> CircleCastObjects
	(this UnityEngine.Vector3 origin
	,	UnityEngine.Vector3 direction
	
	,	float distance
	,	float radius
	,	int layerMask
	) {
		// The capacity of 128 only reserves space; the list still grows if more hits come back.
		System.Collections.Generic.List<
				System.ValueTuple<UnityEngine.GameObject
				, UnityEngine.Vector3>> results
		= new System.Collections.Generic.List<
				System.ValueTuple<UnityEngine.GameObject
				, UnityEngine.Vector3>>(128);
		// Casting to Vector2 drops z, so the sweep runs on the x-y plane. Results keep the order
		// the cast returns its hits in.
		UnityEngine.RaycastHit2D[] hits
		= UnityEngine.Physics2D.CircleCastAll(
				(UnityEngine.Vector2)origin
		,	radius
		,	(UnityEngine.Vector2)direction
		,	distance
		,	layerMask
		);
		if(hits.Length < 1) {
			return	results;
		}
		for(
			int i = 0;
			i					< hits.Length;
			i					+= 1
		) {
			UnityEngine.RaycastHit2D hit = hits[i];
			UnityEngine.GameObject hitObject = hit.collider.gameObject;
			// A zero contact point is treated as having no point, and the object's position is
			// used instead. A real contact exactly at the world origin also takes this path.
			UnityEngine.Vector3 hitPoint = (
					hit.point != UnityEngine.Vector2.zero
					? (UnityEngine.Vector3)hit.point
					: hitObject.transform.position
					);
			results.Add(new System.ValueTuple<UnityEngine.GameObject
					, UnityEngine.Vector3>(hitObject, hitPoint));
		}
		return	results;
	}
	
	/// <summary>
	/// Same sweep as CircleCastObjects. It keeps only colliders whose object carries an aimable
	/// Game_XObj, then applies the optional filter, where null accepts everything.
	/// </summary>
	public	static
	System.Collections.Generic.List<System.ValueTuple<SoulsGame.Game_XObj
		, UnityEngine.Vector3>> FindTargets
	(this UnityEngine.Vector3 origin
	,	UnityEngine.Vector3 direction
	
	,	float distance
	,	float radius
	,	int layerMask
	,	System.Func<SoulsGame.Game_XObj, bool>
			filter = null
	) {
		System.Collections.Generic.List<
				System.ValueTuple<SoulsGame.Game_XObj
				, UnityEngine.Vector3>> results
		= new System.Collections.Generic.List<
				System.ValueTuple<SoulsGame.Game_XObj
				, UnityEngine.Vector3>>(128);
		UnityEngine.RaycastHit2D[] hits
		= UnityEngine.Physics2D.CircleCastAll(
				(UnityEngine.Vector2)origin
		,	radius
		,	(UnityEngine.Vector2)direction
		,	distance
		,	layerMask
		);
		if(hits.Length < 1) {
			return	results;
		}
		for(
			int i = 0;
			i					< hits.Length;
			i					+= 1
		) {
			UnityEngine.RaycastHit2D hit = hits[i];
			SoulsGame.Game_XObj target = hit.collider.GetComponent<SoulsGame.Game_XObj>();
			if(
				target == null
			||	!target.isTargetAimAble
			) {
				continue;
			}

			if(
				filter != null
			&&	!filter.
					Invoke(target)
			) {
				continue;
			}
			
			UnityEngine.Vector3 hitPoint = (
					hit.point != UnityEngine.Vector2.zero
					? (UnityEngine.Vector3)hit.point
					: target.transform.position
					);
			results.Add(new System.ValueTuple<SoulsGame.Game_XObj
					, UnityEngine.Vector3>(target, hitPoint));
		}
		return	results;
	}
	
	/// <summary>
	/// Item2 is the outer radius and Item1 the inner radius. The cast has zero distance, so it is a
	/// stationary overlap, and the direction has no effect.
	/// </summary>
	public	static
	System.Collections.Generic.List<System.ValueTuple<SoulsGame.Game_XObj
		, UnityEngine.Vector3>> FindTargets
	(this UnityEngine.Vector3 origin
	,	System.ValueTuple<float, float>
			range
	,	int layerMask
	,	System.Func<SoulsGame.Game_XObj, bool>
			filter = null
	) {
		System.Collections.Generic.List<
				System.ValueTuple<SoulsGame.Game_XObj
				, UnityEngine.Vector3>> results
		= new System.Collections.Generic.List<
				System.ValueTuple<SoulsGame.Game_XObj
				, UnityEngine.Vector3>>(128);
		UnityEngine.RaycastHit2D[] hits
		= UnityEngine.Physics2D.CircleCastAll(
				(UnityEngine.Vector2)origin
		,	range.Item2
		,	UnityEngine.Vector2.up
		,	0f
		,	layerMask
		);
		if(hits.Length < 1) {
			return	results;
		}
		// Squared distances avoid a square root per hit.
		float minSqrDistance = (range.Item1
				* range.Item1);
		for(
			int i = 0;
			i					< hits.Length;
			i					+= 1
		) {
			UnityEngine.RaycastHit2D hit = hits[i];
			SoulsGame.Game_XObj target = hit.collider.GetComponent<SoulsGame.Game_XObj>();
			if(
				target == null
			||	!target.isTargetAimAble
			) {
				continue;
			}

			// The inner ring is skipped for values of 0.1 or less. It is measured from the
			// target's transform center on x-y, while the outer check uses colliders. With range
			// (2, 5), a target centered 1.5 away is dropped (2.25 < 4) and one 3 away is kept.
			if(
				range.Item1
									> 0.1f
			&&	((UnityEngine.Vector2)(target.transform.position - origin))
						.sqrMagnitude < minSqrDistance
			) {
				continue;
			}

			if(
				filter != null
			&&	!filter.
					Invoke(target)
			) {
				continue;
			}
			
			UnityEngine.Vector3 hitPoint = (
					hit.point != UnityEngine.Vector2.zero
					? (UnityEngine.Vector3)hit.point
					: target.transform.position
					);
			results.Add(new System.ValueTuple<SoulsGame.Game_XObj
					, UnityEngine.Vector3>(target, hitPoint));
		}
		return	results;
	}
	
	/// <summary>
	/// The inner call has no comparer argument, so it binds to the plain range overload. When
	/// nothing is found this returns null rather than an empty list, so callers must check for
	/// both. Without a comparer, the cast order is kept.
	/// </summary>
	public	static
	System.Collections.Generic.List<System.ValueTuple<SoulsGame.Game_XObj
		, UnityEngine.Vector3>> FindTargets
	(this UnityEngine.Vector3 origin
	,	System.ValueTuple<float, float>
			range
	,	int layerMask
	,	System.Func<SoulsGame.Game_XObj, bool>
			filter = null
	,	System.Func<SoulsGame.Game_XObj, SoulsGame.Game_XObj, int>
			comparer = null
	) {
		// The closure adapts the object comparer to the tuple Comparison that List.Sort needs.
		CardDraw.CompareClosure sorter
		= new CardDraw.CompareClosure();
		sorter.cmpFunc = comparer;
	
		System.Collections.Generic.List<
				System.ValueTuple<SoulsGame.Game_XObj
				, UnityEngine.Vector3>> results
		= FindTargets(origin
		,	range
		,	layerMask
		,	filter);
		if(			results == null
				||	results.Count < 1	) {
			return	null;
		}
		if(results.Count == 1) {
			return	results;
		}
		
		if(sorter.cmpFunc != null) {
			results.Sort(new System.Comparison<System.ValueTuple<
						SoulsGame.Game_XObj, UnityEngine.Vector3>>(sorter.Compare));
		}
		
		return	results;
	}
	
	/// <summary>
	/// Returns the default tuple (null object, zero vector) when nothing qualifies. With a comparer
	/// it keeps the lowest-ranked target; without one it draws at random by weight.
	/// </summary>
	public	static
	System.ValueTuple<SoulsGame.Game_XObj, UnityEngine.Vector3>
	FindTarget
	(this UnityEngine.Vector3 origin
	,	System.ValueTuple<float, float>
			range
	,	int layerMask
	,	System.Func<SoulsGame.Game_XObj, bool>
			filter = null
	,	System.Func<SoulsGame.Game_XObj, SoulsGame.Game_XObj, int>
			comparer = null
	) {
		System.Collections.Generic.List<
				System.ValueTuple<SoulsGame.Game_XObj
				, UnityEngine.Vector3>> candidates
		= FindTargets(origin
		,	range
		,	layerMask
		,	filter);
		if(			candidates == null
				||	candidates.Count < 1	) {
			return	default(System.ValueTuple<SoulsGame.Game_XObj
						, UnityEngine.Vector3>);
		}
		if(candidates.Count == 1) {
			return	candidates[0];
		}
		
		if(comparer != null) {
		System.ValueTuple<SoulsGame.Game_XObj
				, UnityEngine.Vector3> best = candidates[0];
		int count = candidates.Count;
		for(
			int i = 1;
			i					< count;
			i					+= 1
		) {
			System.ValueTuple<SoulsGame.Game_XObj
					, UnityEngine.Vector3> candidate = candidates[i];
			// The best entry changes only when the comparer ranks it strictly after the candidate,
			// so on ties the earlier entry wins.
			if(
				comparer.
					Invoke(best.Item1, candidate.Item1)
				> 0
			) {
				best = candidate;
			}
		}
		return	best;
		}
		return	candidates.PickWeighted();
	}
	
	/// <summary>
	/// Builds running weight totals in the shared CumulativeWeights list, which is cleared on every
	/// call. Its contents are only meaningful during one call.
	/// </summary>
	private	static
	System.ValueTuple<SoulsGame.Game_XObj, UnityEngine.Vector3>
	PickWeighted
	(this System.Collections.Generic.List<
			System.ValueTuple<SoulsGame.Game_XObj
			, UnityEngine.Vector3>> candidates) {
		if(candidates.Count < 1) {
			return	default(System.ValueTuple<
					SoulsGame.Game_XObj, UnityEngine.Vector3>);
		}
		int totalWeight = 0;
		CumulativeWeights.Clear();
		for(
			int k = 0;
			k					< candidates.Count;
			k					+= 1
		) {
			System.ValueTuple<SoulsGame.Game_XObj, UnityEngine.Vector3> 
			candidate = 
			candidates[k];
			
			int w = 0;
			if(candidate.Item1 != null) {
				// A "melee" tag token gives weight 2 and any other object weight 1. A "guard"
				// token below overrides both with 4. A null object keeps weight 0.
				w = UnityExtensions.
						ContainsAnyToken
				(	candidate.Item1.
							ObjData._tag
				,	"melee"
				,	' '
				)	? 2 : 1;
				if(	UnityExtensions.
						ContainsAnyToken
						(	candidate.Item1.
									ObjData._tag
						,	"guard"
						,	' '
						)
				) {
					w = 4;
				}
			}

			if(w > 0) {
			totalWeight += w;
			CumulativeWeights.Add(
				totalWeight
			);
			}
			else {
			// Zero-weight entries record -1, so a draw, which is never negative, always passes
			// over them.
			CumulativeWeights.Add(-1);
			}
		}

		// The integer Range excludes its upper bound, so the draw falls in 0 to totalWeight - 1.
		// Example: plain, melee and guard entries give totals 1, 3, 7. A draw of 0 picks the
		// first, 1–2 the second, and 3–6 the third.
		int sum = UnityEngine.Random.Range(
			0, totalWeight
		);
		for(
			int k = 0;
			k					< candidates.Count;
			k					+= 1
		) {
			// The first running total above the draw wins. If every object is null, no total can
			// exceed the draw and the default tuple is returned.
			if(sum >= CumulativeWeights[k]) {
				continue;
			}
			return	candidates[k];
		}

		return	default(System.ValueTuple<
				SoulsGame.Game_XObj, UnityEngine.Vector3>);
	}
	
	/// <summary>
	/// Uses 3D physics unlike the finders above. The sphere of radius Item2 starts 4 radii in front
	/// on z and sweeps 8 radii forward. With radius 2 it runs from z-8 to z+8, covering colliders
	/// within the radius on x-y across that depth.
	/// </summary>
	public	static	void ForEachTarget
	(this UnityEngine.Vector3 origin
	,	System.ValueTuple<float, float>
			range
	,	int layerMask
	,	System.Action<SoulsGame.Game_XObj>
			action
	,	System.Func<SoulsGame.Game_XObj, bool>
			filter = null
	) {
		UnityEngine.Vector3 castStart = origin;
		castStart.z -= range.Item2 * 4f;
	
		UnityEngine.RaycastHit[] hits = UnityEngine.Physics.SphereCastAll(
				castStart
		,	range.Item2
		,	UnityEngine.Vector3.forward
		,	range.Item2 * 8f
		,	layerMask);
		if(hits.Length < 1) {
			return;
		}
		float minSqrDistance = (range.Item1
				* range.Item1);
		for(
			int i = 0;
			i					< hits.Length;
			i					+= 1
		) {
			UnityEngine.RaycastHit hit = hits[i];
			SoulsGame.Game_XObj target = hit.collider.
					GetComponent<SoulsGame.Game_XObj>();
			if(
				target == null
			||	!target.isTargetAimAble
			) {
				continue;
			}

			if(
				range.Item1
									> 0.1f
			&&	((UnityEngine.Vector2)(target.transform.position - origin))
						.sqrMagnitude < minSqrDistance
			) {
				continue;
			}

			if(
				filter != null
			&&	!filter.
					Invoke(target)
			) {
				continue;
			}
			
			// Each accepted hit invokes the action. A target with several colliders can therefore
			// be visited more than once.
			action.Invoke(target);
		}
	}

	public	static
	UnityEngine.Vector3 ToPosition
	(this UnityEngine.Vector3 position
	) {
		// Depth follows height: y = 20 gives z = 2, so points higher on y get larger z.
		position.z
		= position.y * 0.1f;
		return	position;
	}

	public	static
	UnityEngine.Vector3 NormalizeEuler
	(this UnityEngine.Vector3 euler
	) {
		// Zeroing x and y keeps only the rotation about z.
		euler.x = 0f;
		euler.y = 0f;
		return	euler;
	}

	/// <summary>
	/// Skill mods start at index 1, so entry 0 never contributes. A skill with no stored level
	/// reads -1 and is skipped. Mod arrays are collected in a set, so the same array instance is
	/// applied only once.
	/// </summary>
	public	static
	object[] GetStatArgs
	(this SoulsGame.Save_Card card
	) {
		SoulsGame.Json_XObj objCfg	= card.rObjCfg;
		object[] lvData				= card.rObjLvData;
		System.Collections.Hashtable skillLvData	= card.rSkillLvData;
		System.Collections.Generic.Dictionary<string, string> equips
			= card._equips;
		System.Collections.Generic.HashSet<SoulsGame.Json_XObjMod[]>
			modSets	= new System.Collections.Generic.HashSet<
					SoulsGame.Json_XObjMod[]>();
		
		if(objCfg._skills != null) {
			for(
				int N = 1;
				N					< objCfg._skills.Length;
				N					+= 1
			) {
				SoulsGame.Json_XObjSkill skill = objCfg._skills[N];
				int skillLv = UnityExtensions
						.ReadOr<int>(skillLvData, skill.id, -1);
				if(skillLv >= 0) {
					SoulsGame.Json_XObjMod[] skillMods
					= skill.GetObjMod(skillLv);
					if(skillMods != null) {
						modSets.Add(skillMods);
					}
				}
			}
		}
		
		if(equips != null && equips.Count > 0) {
			foreach(
				System.Collections.Generic.KeyValuePair<string, string>
					equip in equips
			) {
				string equipId = equip.Value;
				if(UnityExtensions
						.IsEmpty(equipId)
				) {
					continue;
				}
				// ParseItemKey yields the item, its level and two optional name entries. Mods from
				// each entry present are added at that level.
				System.ValueTuple<SoulsGame.Json_Item, int,
						SoulsGame.Json_TrueName, string,
						SoulsGame.Json_TrueName
				> item		= ParseItemKey(equipId);
				modSets.Add(item.Item1.GetObjMod(item.Item2));
				if(item.Item3 != null) {
					modSets.Add(item.Item3.getLvModList(item.Item2, false));
				}
				if(item.Item5 != null) {
					modSets.Add(item.Item5.getLvModList(item.Item2, false));
				}
			}
		}

		// Each call works on a fresh deep copy, so arrays returned by earlier calls are not
		// changed by later ones.
		SavedLvData
		= UnityExtensions
				.DeepCopy<object[]>(lvData);
		// The base copy is taken only on the first call and then kept across calls. Later calls
		// reuse it and overwrite its mod values below.
		if(BaseLvData == null) {
			BaseLvData
			= UnityExtensions
					.DeepCopy<object[]>(lvData);
		}
		
		// Parry break doubles per card level: level 3 sets 8.
		UnityExtensions
				.SetModValue
				<ModType>(
						SavedLvData,
						ModType.parryBreak,
						(float)(1 << card._lv)
				);
		
		// Additive mods go first, measured against the card's own level data.
		foreach(SoulsGame.Json_XObjMod[] mods in modSets) {
			ModApplier
			.applyMods(
					SavedLvData,
					lvData,
					mods,0,'+');
		}
		
		// Copying the additive results into the base lets the percentage pass below scale values
		// that already include the flat bonuses.
		UnityExtensions
				.CopyModValues(
						SavedLvData,
						BaseLvData);
		
		foreach(SoulsGame.Json_XObjMod[] mods in modSets) {
			ModApplier
			.applyMods(
					SavedLvData,
					BaseLvData,
					mods,0,'%');
		}
		return	SavedLvData;
	}

	/// <summary>
	/// Orders found targets by the caller's comparer of their objects.
	/// </summary>
	sealed class CompareClosure {
		public System.Func<SoulsGame.Game_XObj, SoulsGame.Game_XObj, int> cmpFunc;

		/// <summary>
		/// Only called when cmpFunc is set. A negative result places a before b.
		/// </summary>
		public int Compare(
				System.ValueTuple<SoulsGame.Game_XObj, UnityEngine.Vector3> a
			,	System.ValueTuple<SoulsGame.Game_XObj, UnityEngine.Vector3> b) {
			return	cmpFunc(a.Item1, b.Item1);
		}
	}
}
