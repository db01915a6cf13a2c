/*
 * Keeps the owner's relic minions alive, seated and fighting, and keeps the owner's projectiles
 * flying straight. RelicMinionDirector runs on the owner's body on the server. Each fixed tick it
 * reads per-kind caps from the owner's inventory, prunes dead minions, and after each kind's
 * respawn delay summons the missing ones around the owner. Minions that plant on the ground get a
 * RelicMinionDropToGround that drops them straight down. The other components sit on each minion's
 * master: they aim it at the enemy nearest the owner, teleport it back when it strays too far, and
 * re-sync its copied items every half second.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EntityStates;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Networking;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
	/// <summary>
	/// Added to projectiles by Ensure. It remembers the last real velocity so RestoreIfDeflected
	/// can undo a change of course. It applies the relic shield collision ignores again whenever
	/// RelicMinionHooks.ShieldCacheGeneration moves on.
	/// </summary>
	internal sealed class RelicProjectileFlightHold : MonoBehaviour
	{
		private ProjectileController projectile;
		private Rigidbody rigidbody;
		private Vector3 lastVelocity;
		private bool hasLastVelocity;

		/// <summary>
		/// Starts at int.MinValue so the first check applies the ignores, unless the shared
		/// generation happens to equal that value.
		/// </summary>
		private int appliedShieldGeneration = int.MinValue;

		/// <summary>
		/// Adds the component if it is missing and rebinds its references. It applies the shield
		/// ignores at once, so a projectile spawned this tick does not wait for its first
		/// FixedUpdate.
		/// </summary>
		internal static void Ensure(ProjectileController projectile)
		{
			if (!projectile)
			{
				return;
			}
			RelicProjectileFlightHold flightHold = projectile.GetComponent<RelicProjectileFlightHold>();
			if (!flightHold)
			{
				flightHold = projectile.gameObject.AddComponent<RelicProjectileFlightHold>();
			}
			flightHold.projectile = projectile;
			flightHold.rigidbody = projectile.rigidbody ? projectile.rigidbody : projectile.GetComponent<Rigidbody>();
			flightHold.ApplyShieldIgnoresIfNeeded();
		}

		private void Awake()
		{
			projectile = GetComponent<ProjectileController>();
			rigidbody = GetComponent<Rigidbody>();
		}

		private void FixedUpdate()
		{
			if (!projectile)
			{
				projectile = GetComponent<ProjectileController>();
			}
			if (!rigidbody)
			{
				rigidbody = ((projectile && projectile.rigidbody) ? projectile.rigidbody : GetComponent<Rigidbody>());
			}
			// A changed generation means the set of shields has changed, so the ignores are
			// applied again against the new set.
			if (appliedShieldGeneration != RelicMinionHooks.ShieldCacheGeneration)
			{
				ApplyShieldIgnoresIfNeeded();
			}
			// A squared speed of 0.01 means a speed of 0.1, so a near-stopped body never
			// overwrites the remembered flight vector.
			if (rigidbody && rigidbody.velocity.sqrMagnitude > 0.01f)
			{
				lastVelocity = rigidbody.velocity;
				hasLastVelocity = true;
			}
		}

		private void ApplyShieldIgnoresIfNeeded()
		{
			int generation = RelicMinionHooks.ShieldCacheGeneration;
			if (appliedShieldGeneration == generation)
			{
				return;
			}
			RelicMinionHooks.IgnoreProjectileVsRelicCollectiveShields(projectile);
			appliedShieldGeneration = generation;
		}

		/// <summary>
		/// Nothing happens unless a real velocity was recorded. A body still moving within 12
		/// degrees of that recorded heading counts as undeflected and is left alone. Otherwise it
		/// gets its old velocity back, loses its spin, and is turned to face along that velocity.
		/// </summary>
		internal void RestoreIfDeflected()
		{
			if (!hasLastVelocity || !rigidbody || lastVelocity.sqrMagnitude <= 0.01f)
			{
				return;
			}
			if (rigidbody.velocity.sqrMagnitude > 0.01f && Vector3.Angle(rigidbody.velocity, lastVelocity) < 12f)
			{
				return;
			}
			rigidbody.angularVelocity = Vector3.zero;
			rigidbody.velocity = lastVelocity;
			transform.rotation = Quaternion.LookRotation(lastVelocity.normalized);
		}
	}

	internal sealed class RelicMinionMarker : MonoBehaviour
	{
		internal RelicStatKind Kind;

		internal RelicMinionDef Spec;
	}

	/// <summary>
	/// Carries no data; only its presence on an object means anything.
	/// </summary>
	internal sealed class RelicMinionStatsApplied : MonoBehaviour
	{
	}

	/// <summary>
	/// Keeps one list of live masters per minion kind. Caps come from the owner's inventory and are
	/// refreshed every tick, and timers count up to each kind's RespawnSeconds. Disabling the
	/// director kills every minion it tracks.
	/// </summary>
	internal sealed class RelicMinionDirector : MonoBehaviour
	{
		private readonly Dictionary<RelicStatKind, List<CharacterMaster>> herds = new Dictionary<RelicStatKind, List<CharacterMaster>>();

		private readonly Dictionary<RelicStatKind, int> caps = new Dictionary<RelicStatKind, int>();

		private readonly Dictionary<RelicStatKind, float> timers = new Dictionary<RelicStatKind, float>();

		private CharacterBody owner;

		private void OnEnable()
		{
			owner = GetComponent<CharacterBody>();
			RefreshCaps();
			foreach (RelicMinionDef spec in RelicMinionHooks.Specs)
			{
				// Starting each timer at RespawnSeconds makes the first FixedUpdate below cap
				// spawn at once instead of waiting a full delay.
				timers[spec.Kind] = spec.RespawnSeconds;
			}
		}

		private void OnDisable()
		{
			DestroyAll();
		}

		internal void RefreshCaps()
		{
			owner = (owner ? owner : GetComponent<CharacterBody>());
			caps.Clear();
			if (!owner || !owner.inventory)
			{
				return;
			}
			foreach (RelicMinionDef spec in RelicMinionHooks.Specs)
			{
				// Mathf.RoundToInt rounds halves to even, so a total of 1.6 gives 2, 2.5 gives 2,
				// and 0.4 gives 0. A cap of 0 leaves the kind out of caps, and FixedUpdate then
				// kills that herd.
				int cap = Mathf.RoundToInt(RelicCatalog.GetEffectTotal(owner.inventory, spec.Kind));
				if (cap > 0)
				{
					caps[spec.Kind] = cap;
					if (!herds.ContainsKey(spec.Kind))
					{
						herds[spec.Kind] = new List<CharacterMaster>();
					}
				}
			}
		}

		private void FixedUpdate()
		{
			if (!NetworkServer.active || !owner)
			{
				return;
			}
			if (!RelicMinionHooks.CanHostRelicMinionDirector(owner))
			{
				// Disabling triggers OnDisable, which runs DestroyAll a second time over lists
				// that are already empty.
				DestroyAll();
				base.enabled = false;
				return;
			}
			if (RelicMinionHooks.IsBeforeRunStartSpawn())
			{
				return;
			}
			RefreshCaps();
			foreach (RelicMinionDef spec in RelicMinionHooks.Specs)
			{
				if (!caps.TryGetValue(spec.Kind, out var cap) || cap <= 0)
				{
					DestroyHerd(spec.Kind);
					continue;
				}
				Prune(spec.Kind);
				int alive = (herds.TryGetValue(spec.Kind, out var herd)) ? herd.Count : 0;
				if (alive >= cap)
				{
					// The timer is held at zero while the herd is full, so a lost minion is
					// replaced one full RespawnSeconds later. With a 10 second delay and a 0.02
					// second fixed step, that is 500 ticks.
					timers[spec.Kind] = 0f;
					continue;
				}
				if (!timers.TryGetValue(spec.Kind, out var timer))
				{
					timer = spec.RespawnSeconds;
				}
				timer += Time.fixedDeltaTime;
				if (timer >= spec.RespawnSeconds)
				{
					SpawnMissing(spec, cap);
					timer = 0f;
				}
				timers[spec.Kind] = timer;
			}
		}

		private void SpawnMissing(RelicMinionDef spec, int cap)
		{
			GameObject master = RelicMinionHooks.MasterPrefab(spec);
			if (!master)
			{
				return;
			}
			Prune(spec.Kind);
			if (!herds.TryGetValue(spec.Kind, out var herd))
			{
				herd = new List<CharacterMaster>();
				herds[spec.Kind] = herd;
			}
			TeamIndex team = owner.teamComponent ? owner.teamComponent.teamIndex : TeamIndex.Player;
			// All missing minions are summoned in the same call. They are spaced evenly on a ring:
			// with 3 missing they sit at 0, 120 and 240 degrees, SpawnRadius from the owner.
			int missing = cap - herd.Count;
			for (int i = 0; i < missing; i++)
			{
				float angle = 360f * (float)i / (float)Mathf.Max(1, missing);
				// Planted minions start 8 units above the owner's core so the drop has room to
				// find ground; the others appear 2 units up.
				float height = ((!spec.PlantOnGround) ? 2f : 8f);
				Vector3 position = owner.corePosition + Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward * spec.SpawnRadius + Vector3.up * height;
				MasterSummon summon = new MasterSummon
				{
					masterPrefab = master,
					position = position,
					rotation = owner.transform.rotation,
					summonerBodyObject = owner.gameObject,
					teamIndexOverride = team,
					ignoreTeamMemberLimit = true,
					useAmbientLevel = true
				};
				CharacterMaster minion = summon.Perform();
				if (!minion)
				{
					continue;
				}
				if (minion.inventory && owner.inventory)
				{
					minion.inventory.CopyItemsFrom(owner.inventory, RelicMinionHooks.CopyFilterFor(spec));
				}
				RelicMinionHooks.ConfigureMinion(minion, spec, owner);
				if (spec.PlantOnGround)
				{
					Vector3 air = position;
					CharacterBody boundBody = minion.GetBody();
					if (boundBody)
					{
						BeginMinionDrop(boundBody, air);
					}
					else
					{
						// The body may not exist yet, so the drop starts when the body starts. The
						// captured air position keeps this minion's own ring spot.
						minion.onBodyStart += delegate(CharacterBody body)
						{
							BeginMinionDrop(body, air);
						};
					}
				}
				herd.Add(minion);
			}
		}

		private static void BeginMinionDrop(CharacterBody body, Vector3 air)
		{
			if (!body)
			{
				return;
			}
			RelicMinionDropToGround drop = body.GetComponent<RelicMinionDropToGround>();
			if (!drop)
			{
				drop = body.gameObject.AddComponent<RelicMinionDropToGround>();
			}
			drop.Begin(air);
		}

		/// <summary>
		/// Walks the list backwards so RemoveAt does not skip the entry after a removed one.
		/// </summary>
		private void Prune(RelicStatKind kind)
		{
			if (!herds.TryGetValue(kind, out var herd))
			{
				return;
			}
			for (int i = herd.Count - 1; i >= 0; i--)
			{
				CharacterMaster minion = herd[i];
				if (!minion || minion.IsDeadAndOutOfLivesServer())
				{
					herd.RemoveAt(i);
				}
			}
		}

		private void DestroyHerd(RelicStatKind kind)
		{
			if (herds.TryGetValue(kind, out var herd))
			{
				for (int i = 0; i < herd.Count; i++)
				{
					if (herd[i])
					{
						herd[i].TrueKill();
					}
				}
				herd.Clear();
			}
		}

		private void DestroyAll()
		{
			foreach (KeyValuePair<RelicStatKind, List<CharacterMaster>> pair in herds)
			{
				List<CharacterMaster> herd = pair.Value;
				for (int i = 0; i < herd.Count; i++)
				{
					if (herd[i])
					{
						herd[i].TrueKill();
					}
				}
				herd.Clear();
			}
		}
	}

	/// <summary>
	/// Every 0.25 seconds it overwrites the minion AI's current enemy. The search is centred on the
	/// owner, not the minion, so minions defend the area around the owner. It takes the nearest
	/// living enemy in line of sight within Radius, and clears the target when none is found.
	/// </summary>
	internal sealed class RelicMinionOwnerSense : MonoBehaviour
	{
		internal CharacterBody Owner;

		internal float Radius = 40f;

		private BaseAI ai;

		private readonly BullseyeSearch search = new BullseyeSearch();

		private float searchTimer;

		private void Awake()
		{
			ai = GetComponent<BaseAI>();
		}

		private void FixedUpdate()
		{
			if (!NetworkServer.active || !ai || !Owner)
			{
				return;
			}
			searchTimer -= Time.fixedDeltaTime;
			if (searchTimer > 0f)
			{
				return;
			}
			searchTimer = 0.25f;
			TeamIndex team = (Owner.teamComponent ? Owner.teamComponent.teamIndex : TeamIndex.Player);
			search.searchOrigin = Owner.corePosition;
			search.maxDistanceFilter = Radius;
			search.teamMaskFilter = TeamMask.GetEnemyTeams(team);
			search.filterByLoS = true;
			search.sortMode = BullseyeSearch.SortMode.Distance;
			search.RefreshCandidates();
			search.FilterOutGameObject(Owner.gameObject);
			HurtBox target = null;
			foreach (HurtBox hurtBox in search.GetResults())
			{
				if (hurtBox && hurtBox.healthComponent && hurtBox.healthComponent.alive)
				{
					target = hurtBox;
					break;
				}
			}
			if (target)
			{
				ai.currentEnemy.gameObject = target.healthComponent.gameObject;
			}
			else
			{
				ai.currentEnemy.Reset();
			}
		}
	}

	internal sealed class RelicMinionRecall : MonoBehaviour
	{
		internal CharacterBody Owner;

		internal float Distance = 100f;

		/// <summary>
		/// Runs each fixed tick on the server. It is skipped while a drop is still settling the
		/// body. Comparing squared distances avoids a square root: the default 100 becomes 10000.
		/// </summary>
		private void FixedUpdate()
		{
			if (!NetworkServer.active || !Owner)
			{
				return;
			}
			CharacterMaster master = GetComponent<CharacterMaster>();
			CharacterBody body = master ? master.GetBody() : null;
			if (!body)
			{
				return;
			}
			if (body.GetComponent<RelicMinionDropToGround>())
			{
				return;
			}
			if ((body.corePosition - Owner.corePosition).sqrMagnitude < Distance * Distance)
			{
				return;
			}
			// Picks a random point within 3 units of the owner's core. Planted minions are put on
			// the ground near it; others have their height fixed at 2 units above the owner.
			Vector3 destination = Owner.corePosition + UnityEngine.Random.insideUnitSphere * 3f;
			RelicMinionMarker marker = GetComponent<RelicMinionMarker>();
			bool plantOnGround = marker && marker.Spec != null && marker.Spec.PlantOnGround;
			if (plantOnGround)
			{
				RelicMinionHooks.TeleportBodyToGround(body, destination);
				return;
			}
			destination.y = Owner.corePosition.y + 2f;
			TeleportHelper.TeleportBody(body, destination);
		}
	}

	/// <summary>
	/// Every 0.5 seconds it copies the owner's items into the minion's inventory, then applies
	/// elite equipment. The last argument of SyncCopiedItems is false while a drop component is
	/// still on the body.
	/// </summary>
	internal sealed class RelicMinionInventorySync : MonoBehaviour
	{
		internal CharacterBody Owner;

		internal RelicMinionDef Spec;

		private Inventory dest;

		private float syncTimer;

		private void Awake()
		{
			CharacterMaster master = GetComponent<CharacterMaster>();
			dest = (master ? master.inventory : null);
		}

		private void FixedUpdate()
		{
			if (!NetworkServer.active || !Owner || !Owner.inventory || !dest)
			{
				return;
			}
			syncTimer -= Time.fixedDeltaTime;
			if (syncTimer > 0f)
			{
				return;
			}
			syncTimer = 0.5f;
			CharacterBody body = (GetComponent<CharacterMaster>() ? GetComponent<CharacterMaster>().GetBody() : null);
			bool pendingLeafSettle = body && body.GetComponent<RelicMinionDropToGround>();
			RelicMinionHooks.SyncCopiedItems(dest, Owner.inventory, Spec, !pendingLeafSettle);
			RelicMinionHooks.ApplyEliteEquipment(dest, Spec);
		}
	}

	/// <summary>
	/// On its first tick it teleports the body to the air point and sets it falling. After that it
	/// moves the body down 22 units per second (0.44 per 0.02 second tick), with x and z pinned. It
	/// stops at ground found by raycast, or at the timeout.
	/// </summary>
	internal sealed class RelicMinionDropToGround : MonoBehaviour
	{
		private const float FallSpeed = 22f;

		private const float LandPadding = 0.15f;

		private Vector3 airPosition;

		private bool started;

		/// <summary>
		/// Counts down only on ticks whose raycast finds no ground, and Begin does not reset it.
		/// </summary>
		private float timeout = 6f;

		internal void Begin(Vector3 air)
		{
			airPosition = air;
			// Clearing started makes the next tick teleport to the new air point, so a second
			// Begin restarts the drop.
			started = false;
		}

		private void FixedUpdate()
		{
			CharacterBody body = GetComponent<CharacterBody>();
			if (!body)
			{
				return;
			}
			if (!started)
			{
				started = true;
				TeleportHelper.TeleportBody(body, airPosition);
				CharacterMotor airMotor = body.characterMotor;
				if (airMotor)
				{
					airMotor.velocity = new Vector3(0f, -FallSpeed, 0f);
				}
				return;
			}
			Vector3 next = body.transform.position;
			next.x = airPosition.x;
			next.z = airPosition.z;
			next.y -= FallSpeed * Time.fixedDeltaTime;
			timeout -= Time.fixedDeltaTime;
			// The ray starts 3 units above the next position, so ground just above the body's feet
			// is still found. It hits only the world layer and ignores triggers.
			Vector3 from = new Vector3(next.x, next.y + 3f, next.z);
			if (Physics.Raycast(from, Vector3.down, out var hit, 400f, (int)LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
			{
				float landY = hit.point.y + LandPadding;
				if (next.y <= landY)
				{
					next.y = landY;
					TeleportHelper.TeleportBody(body, next);
					CharacterMotor settledMotor = body.characterMotor;
					if (settledMotor)
					{
						settledMotor.velocity = Vector3.zero;
					}
					// Once landed, the minion gets one MinionLeash if it has none.
					if (body.inventory && RoR2Content.Items.MinionLeash && body.inventory.GetItemCount(RoR2Content.Items.MinionLeash) <= 0)
					{
						body.inventory.GiveItem(RoR2Content.Items.MinionLeash);
					}
					UnityEngine.Object.Destroy(this);
					return;
				}
			}
			else if (timeout <= 0f)
			{
				UnityEngine.Object.Destroy(this);
				return;
			}
			TeleportHelper.TeleportBody(body, next);
			CharacterMotor motor = body.characterMotor;
			if (motor)
			{
				motor.velocity = new Vector3(0f, -FallSpeed, 0f);
			}
		}
	}
}
