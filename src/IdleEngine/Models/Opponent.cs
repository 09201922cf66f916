/*
 * Models an enemy: identity and appearance fixed at construction, plus per-fight health, damage
 * and attack cooldown set by Setup. Damage and cooldown are scaled by boost constants from
 * BoostManager, looked up under this opponent's combatant type. The attack timer works as a small
 * cycle: Setup or SetAttacking starts a cooldown, UpdateTimeSinceAttack advances it each tick, and
 * the cooldown clears once the boosted length has elapsed.
 */
using IdleEngine.Modules;
using UnityEngine;

namespace IdleEngine.Models
{
	public class Opponent
	{
		public const string OpponentBoostIdentifier = "opponent";
		public const string OpponentDamageConstant  = "opponent_damage";
		public const string OpponentCoolDownConstant  = "opponent_cooldown";
		public const string OpponentStunConstant  = "opponent_stun";

		private const string OPPONENT_NAME_TERM_PREFIX = "Config/Opponents/Name/";
		private const string BOSS_NAME_TERM_PREFIX     = "Config/Teammates/Name/";

		private double damage , cooldown;
		/// <summary>
		/// True while a cooldown is running; Setup also sets it, so an opponent starts each fight
		/// on cooldown.
		/// </summary>
		private bool hasAttacked = false;
		private double timeSinceAttack = 0;

		public enum OpponentType
		{
			Jobber = 0,
			Miniboss = 1,
			Boss = 2,
			Exhibition = 3
		}
		
		public string Identifier{get;protected set;}

		public string Name{get;protected set;}

		public OpponentType OppType{get;protected set;}

		public string CombatantTypeId{get;protected set;}

		public double TotalHealth{get;protected set;}

		public string SkeletonName{get;protected set;}
		
		public string SkeletonSkin{get;protected set;}
		
		public bool IsFemale {get;protected set;}
		
		public int Progression {get;protected set;}

		public double SustainedDamage{get;set;}

		public enum Flip
		{
			Random,
			Always,
			Never,
		}

		public Flip flip{get;protected set;}

		public Opponent( string identifier , string name , string voice , string combatantTypeId ,
		                 string skeletonName , string skeletonSkin , OpponentType oppType , int progression , Opponent.Flip flip )
		{
			Identifier = identifier;
			Name = name;
			CombatantTypeId = combatantTypeId;
			SkeletonName = skeletonName;
			SkeletonSkin = skeletonSkin;
			// Any voice other than exactly "female" counts as not female; a null voice throws.
			IsFemale = voice.Equals("female");
			OppType = oppType;
			Progression = progression;
			this.flip = flip;
		}
		
		public void Setup(double totalHealth , double damage = 0 , double cooldown = 0)
		{
			timeSinceAttack = 0;
			TotalHealth = totalHealth;
			this.damage = damage;
			this.cooldown = cooldown;
			SustainedDamage = 0;
			hasAttacked = true;
		}

		public void SetAttacking()
		{
			hasAttacked = true;
			timeSinceAttack = 0;
		}

		/// <summary>
		/// Adds delta and returns the remaining cooldown: with a boosted cooldown of 3, reaching
		/// 3.5 seconds returns -0.5 and clears the attacking state, so the next call returns 0.
		/// </summary>
		public double UpdateTimeSinceAttack(double delta)
		{
			double remainingCooldown = 0;
			if(hasAttacked)
			{
				timeSinceAttack += delta;
				remainingCooldown = CooldownRemaining ();
				if(remainingCooldown <= 0)
				{
					hasAttacked = false;
				}
			}
			return remainingCooldown;
		}

		public double CooldownRemaining()
		{
			if(!hasAttacked)
			{
				return 0;
			}
			return Cooldown() - timeSinceAttack;
		}

		/// <summary>
		/// Boosts add to a base of 1, so a boost value of 0.5 makes cooldown 2 into 3; applyBoosts
		/// false gives the raw value.
		/// </summary>
		public double Cooldown(bool applyBoosts = true , bool applyFinite = true)
		{
			return cooldown * ( applyBoosts ? GetConstant(OpponentCoolDownConstant , applyFinite) : 1 );
		}
		
		public double Damage(bool applyBoosts = true , bool applyFinite = true)
		{
			return damage * ( applyBoosts ? GetConstant(OpponentDamageConstant , applyFinite) : 1 );
		}
		
		private double GetConstant(string constant , bool applyFinite = true , double baseValue = 1)
		{
			// Looks up the constant for this combatant type under the opponent identifier, passing
			// 0 as the default.
			return baseValue + BoostManager.instance.GetConstantValue(constant, 0, CombatantTypeId, OpponentBoostIdentifier, applyFinite);
		}

		public bool IsStunned()
        {
			// Looked up without the combatant type or opponent identifier, so this stun applies
			// the same to every opponent.
			return BoostManager.instance.GetConstantValue(OpponentStunConstant, 0) > 0;
		}

		public bool IsBoss
		{
			// Minibosses and Exhibition opponents count as bosses here too.
			get { return OppType != OpponentType.Jobber; }
		}

		public CombatantType GetCombatantType()
		{
			return Singleton<ConfigManager>.instance.GetCombatentTypeById(CombatantTypeId);
		}

		public string GetNameTerm()
		{
			// Only full bosses take their name from the teammate name table; minibosses use the
			// opponent one.
			if(OppType == OpponentType.Boss)
			{
				return BOSS_NAME_TERM_PREFIX + Identifier;
			}
			else
			{
				return OPPONENT_NAME_TERM_PREFIX + Identifier;
			}
		}
	}
}
