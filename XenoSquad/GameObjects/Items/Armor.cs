/*
 * Armor is gear whose numbers all come from an ArmorSetup template. The constructor copies
 * identity fields from the template, builds a damage-type resistance map, computes per-location
 * maximum armor values through the overridable CalculateArmorLocations, and, for anything but a
 * helmet, appends two display stats. Most properties read straight through to Template, and Clone
 * makes a new Armor from that same template.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Prilerel;
using Prilerel.GameObjects;
using static Prilerel.GameObjects.BulletSetup;
using static Prilerel.GameObjects.ItemSetup;
using Prilerel.Items;
using Prilerel.Network;

namespace XenoSquad.GameObjects.Items
{
	public class Armor : ModelGear
	{
		/// <summary>
		/// Gets one key per Damage_Type the constructor adds; Dictionary.Add throws on a repeated
		/// key, so each type must be added exactly once.
		/// </summary>
		public Dictionary<Damage_Type, float> _resistanceMap = new Dictionary<Damage_Type, float>();

		protected ArmorSetup Template { get; private set; }



		public Dictionary<Damage_Type, float> ResistanceMap { get { return _resistanceMap; } }
		/// <summary>
		/// The new modifier hides an inherited DamageResistance member, so the value a caller gets
		/// depends on the static type it reads through.
		/// </summary>
		public new float DamageResistance { get { return Template.DamageResistance; } }
		public float ChemicalResistance { get { return Template.ChemicalResistance; } }
		public float ConcussiveResistance { get { return Template.ConcussiveResistance; } }
		public float EMPResistance { get { return Template.EMPResistance; } }
		public float ExplosiveResistance { get { return Template.ExplosiveResistance; } }
		public float IncendiaryResistance { get { return Template.IncendiaryResistance; } }
		public float PlasmaResistance { get { return Template.PlasmaResistance; } }
		public float PiercingResistance { get { return Template.PiercingResistance; } }
		/// <summary>
		/// The setter discards assignments, so Description always returns the template's text,
		/// including after the constructor assigns it.
		/// </summary>
		public override string Description { get { return Template.Description; } set { } }
		public int BaseArmorValue { get { return Template.BaseArmorValue; } }

		protected float[] _locationMaxAV;
		public float[] LocationMaxAV{ get { return _locationMaxAV; } }

		public Armor(ArmorSetup template) : base(template.Name, GearType.ARMOR, template.EquipmentCode, template.ClassCode, template.XPLevel)
		{
			ItemId = template.ID;
			EquipmentType = template.EquipType;
			Template = template;
			Description = template.Description;
			_resistanceMap.Add(Damage_Type.CHEMICAL, Template.ChemicalResistance);
			_resistanceMap.Add(Damage_Type.CONCUSSIVE, Template.ConcussiveResistance);
			_resistanceMap.Add(Damage_Type.EMP, Template.EMPResistance);
			_resistanceMap.Add(Damage_Type.EXPLOSIVE, Template.ExplosiveResistance);
			_resistanceMap.Add(Damage_Type.INCENDIARY, Template.IncendiaryResistance);
			_resistanceMap.Add(Damage_Type.PLASMA, Template.PlasmaResistance);
			_resistanceMap.Add(Damage_Type.PIERCING, Template.PiercingResistance);
			// RADIATION and NONE have no template value and are fixed at zero.
			_resistanceMap.Add(Damage_Type.RADIATION, 0);
			_resistanceMap.Add(Damage_Type.NONE, 0);


			//Calculate the max AV for each hitbox.
			CalculateArmorLocations();


			// Helmets get no stats; other armor gets two, each scaled from a template number, e.g.
			// DamageResistance 25 gives a Damage Resistance value of 0.25.
			if(EquipmentType != EquipmentType.HELMET) {
				Stats.Add(new GearStats { Name = "Damage Resistance", Value = DamageResistance / 100 });
				Stats.Add(new GearStats { Name = "Armor Value", Value = BaseArmorValue / 3448f });
			}
		}

		//Calculates armor locations. Can be overriden.
		protected virtual void CalculateArmorLocations()
		{
			// BaseArmorValue is cast to float before dividing so the fraction survives; e.g. 170
			// gives 10.
			float generalAV = (float)BaseArmorValue / 17;
			// Seventeen entries: fifteen at generalAV, index 7 at double and index 8 at triple, so
			// the total is 20 times generalAV; with generalAV 10 that is 10 everywhere except 20
			// and 30, totalling 200.
			_locationMaxAV = new float[] {
			                   	generalAV,
			                   	generalAV,
			                   	generalAV,
			                   	generalAV,
			                   	generalAV,
			                   	generalAV,
			                   	generalAV,
			                   	generalAV * 2,
			                   	generalAV * 3,
			                   	generalAV,
			                   	generalAV,
			                   	generalAV,
			                   	generalAV,
			                   	generalAV,
			                   	generalAV,
			                   	generalAV,
			                   	generalAV
			                   };
		}

		/// <summary>
		/// Builds a fresh Armor from Template instead of copying this instance, so the resistance
		/// map, stats and location array are all rebuilt.
		/// </summary>
		protected override BaseItem Clone()
		{
			return new Armor(Template);
		}
	}
}
