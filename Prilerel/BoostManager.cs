/*
 * Tracks a player's base skills and the boosts layered on top of them, and answers rank lookups
 * from a separate adjusted copy. SetSkills must run first: it sizes the adjusted array and clears
 * every boost list. AddXP and the boost add/remove methods only set a shared dirty flag. Update,
 * called every frame, turns that flag into a throttled RecalcStats. It also ages temporary boosts
 * on its own timer, and an expired boost sets the flag again.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Prilerel.ClassSystem.SkillSystem;
using Prilerel.Helpers;

namespace Prilerel
{
	public class BoostManager
	{
		/// <summary>
		/// Maximum number of perks kept; AddPerk drops the oldest ones beyond this.
		/// </summary>
		public int PerkCount
		{
			get;
			set;
		}
		
		public List<Boost> Perks
		{
			get
			{
				return _perks;
			}
		}
		
		public List<Boost> GearBoosts
		{
			get
			{
				return _gearBoosts;
			}
		}
		
		public List<Boost> TempBoosts
		{
			get
			{
				return _tempBoosts;
			}
		}
		
		/// <summary>
		/// Minimum milliseconds of game time between two recalculations triggered by the dirty
		/// flag.
		/// </summary>
		public int DefaultSkillsCheck
		{
			get;
			set;
		}
		
		public int TempBoostUpdate
		{
			get;
			set;
		}
		
		/// <summary>
		/// Base skills as passed to SetSkills; AddXP changes these.
		/// </summary>
		private Skill[] _skills = new Skill[0];
		/// <summary>
		/// Base ranks plus boost adjustments, rebuilt by RecalcStats; Rank reads from here.
		/// </summary>
		private Skill[] _adjustedSkills = new Skill[0];
		private List<Boost> _perks = new List<Boost>();
		private List<Boost> _gearBoosts = new List<Boost>();
		private List<Boost> _tempBoosts = new List<Boost>();
		/// <summary>
		/// Starts true so the first Update after the throttle interval builds the adjusted ranks.
		/// </summary>
		private bool _skillsDirty = true;
		
		private double _lastTempCheckMS;
		private double _lastSkillCheckMS;
		
		public BoostManager()
		{
			PerkCount = 2;
			DefaultSkillsCheck = 200;
			TempBoostUpdate = 200;
		}
		
		/// <summary>
		/// Ids outside the array, including any id before SetSkills has run, report rank 0 instead
		/// of throwing.
		/// </summary>
		public int Rank(int skillId)
		{
			if(skillId < 0 || skillId >= _adjustedSkills.Length)
			{
				return 0;
			}
			
			return _adjustedSkills[skillId].Rank;
		}
		
		public void SetSkills(Skill[] playerSkills)
		{
			_skills = playerSkills ?? new Skill[0];
			
			// The existing adjusted instances are reused when the skill count is unchanged;
			// ResetRank overwrites their ranks either way.
			if(_adjustedSkills == null || _adjustedSkills.Length != _skills.Length)
			{
				// Make sure all adjusted skills are unique instances
				_adjustedSkills = new Skill[_skills.Length];
				for(int i = 0; i < _adjustedSkills.Length; ++i)
				{
					_adjustedSkills[i] = new Skill(i);
				}
			}
			
			ResetRank();
			_perks.Clear();
			_gearBoosts.Clear();
			_tempBoosts.Clear();
		}
		
		private void ResetRank()
		{
			for(int i = 0; i < _skills.Length; ++i)
			{
				_adjustedSkills[i].Rank = _skills[i].Rank;
			}
		}
		
		/// <summary>
		/// The rank is recomputed from the total XP, so a recalculation is only queued when the
		/// gain actually crosses a rank boundary.
		/// </summary>
		public void AddXP(int skillId, int xp)
		{
			if(skillId >= 0 && skillId < _skills.Length)
			{
				var oldskillRank = _skills[skillId].Rank;
				
				_skills[skillId].XP += xp;
				_skills[skillId].Rank = ExperienceHelper.GetSkillRank(_skills[skillId].XP);
				
				if(_skills[skillId].Rank != oldskillRank)
					_skillsDirty = true;
			}
		}
		
		public void Update(GameTime gameTime)
		{
			double currentMS = gameTime.TotalGameTime.TotalMilliseconds;
			
			if(_skillsDirty)
			{
				// Throttle: with DefaultSkillsCheck 200 and the last check at 1000 ms, a change at
				// 1050 ms is applied at the first Update at or after 1200 ms.
				if(currentMS - _lastSkillCheckMS >= DefaultSkillsCheck)
				{
					_lastSkillCheckMS = currentMS;
					
					RecalcStats();
					
					_skillsDirty = false;
				}
			}
			
			if(currentMS - _lastTempCheckMS >= TempBoostUpdate)
			{
				_lastTempCheckMS = currentMS;
				
				// Temporary boosts
				for(int i = _tempBoosts.Count - 1; i >= 0; --i)
				{
					var b = _tempBoosts[i];
					
					b.Update(gameTime);
					
					if(b.Expired)
					{
						_skillsDirty = true;
						_tempBoosts.Remove(b);
					}
				}
			}
		}
		
		/// <summary>
		/// Matches by BoostType, not by instance. With all false, only the last matching entry in
		/// the list is removed.
		/// </summary>
		private void RemoveBoosts(List<Boost> boostList, Boost boost, bool all)
		{
			for(int i = boostList.Count - 1; i >= 0; --i)
			{
				if(boostList[i].BoostType == boost.BoostType)
				{
					boostList.RemoveAt(i);
					
					_skillsDirty = true;
					
					if(!all)
						return;
				}
			}
		}
		
		public void AddPerk(Boost boost)
		{
			_perks.Add(boost);
			
			// Oldest perks sit at index 0. With PerkCount 2 and perks [A, B], adding C leaves [B,
			// C].
			while(_perks.Count > PerkCount)
			{
				_perks.RemoveAt(0);
			}
			
			_skillsDirty = true;
		}
		
		public virtual void AddGearBoost(Boost boost)
		{
			_gearBoosts.Add(boost);
			_skillsDirty = true;
		}
		
		public virtual void RemoveGearBoost(Boost boost)
		{
			RemoveBoosts(_gearBoosts, boost, false);
		}
		
		/// <summary>
		/// The boost is initialized before it joins the list, so Update only sees initialized
		/// temporary boosts.
		/// </summary>
		public void AddTempBoost(Boost boost)
		{
			boost.Initialize();
			_tempBoosts.Add(boost);
			_skillsDirty = true;
		}
		
		public void RemoveTempBoost(Boost boost)
		{
			RemoveBoosts(_tempBoosts, boost, true);
		}
		
		/// <summary>
		/// Ranks are reset to the base values first, so boosts apply once per recalculation instead
		/// of stacking on earlier results.
		/// </summary>
		public void RecalcStats()
		{
			ResetRank();
			
			AdjustBoosts(_perks);
			AdjustBoosts(_gearBoosts);
			AdjustBoosts(_tempBoosts);
		}
		
		private void AdjustBoosts(List<Boost> boostList)
		{
			for(int i = 0; i < boostList.Count; ++i)
			{
				for(int j = 0; j < boostList[i].SkillAffects.Count; ++j)
				{
					// Each SkillID must be a valid index into the array built by SetSkills.
					_adjustedSkills[boostList[i].SkillAffects[j].SkillID].AdjustRank(boostList[i].SkillAffects[j].Rank);
				}
			}
		}
	}
}
