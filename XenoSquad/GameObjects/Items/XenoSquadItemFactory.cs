/*
 * Builds the item catalogue from two XML content files and registers a concrete item object per
 * setup entry. Weapons are given their compatible bullet ids from the join file before they are
 * created. After that, GetItem attaches a crosshair object to every weapon it returns, chosen by
 * the weapon's crosshair type. The static helpers reach the shared factory through
 * ItemFactory.Factory and cast it to this class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Prilerel;
using Prilerel.IO;
using Prilerel.GameObjects;
using Prilerel.Bullets;
using Prilerel.GameObjects.ItemTemplates;
using Prilerel.Items;
using static Prilerel.PrilerelResources;

namespace XenoSquad.GameObjects.Items
{
	/// <summary>
	/// Generates and manages the references to items.
	/// </summary>
	public class XenoSquadItemFactory : ItemFactoryImpl
	{
		public int DefaultArmor
		{
			get;
			set;
		}
		
		public int DefaultHelmet
		{
			get;
			set;
		}
		
		public int DefaultSecondary
		{
			get;
			set;
		}
		
		/// <summary>
		/// Class types without a case, and type 3, share the same default.
		/// </summary>
		public int GetDefaultPrimary(byte classType)
		{
			switch(classType)
			{
			case 3:
				return 21001;
			case 2:
				return 26010;
			case 4:
				return 24002;
			default:
				return 21001;
			}
		}
		
		public int GetDefaultSecondary(byte classType)
		{
			switch(classType)
			{
			case 2:
				return 2025;
			default:
				return 20001;
			}
		}
		
		public override void Initialize()
		{
			// Passed to the deserializer alongside the list type so entries of these derived setup
			// types can be read from the item file.
			Type[] itemSerializeTypes = new Type[]
			{
				typeof(ItemSetup),
				typeof(WeaponSetup),
				typeof(RangeWeaponSetup),
				typeof(MeleeWeaponSetup),
				typeof(BulletSetup),
				typeof(EnergyWeaponSetup),
				typeof(EquipmentSetup),
				typeof(VoxelItemSetup),
				typeof(ArmorSetup)
			};
			Type[] joinSerializeTypes = new Type[]
			{
				typeof(WeaponBulletJoinSetup)
			};
			
			var stream = TitleContainer.OpenStream("Content/XSItems.xml");
			var itemSetupList = (List<ItemSetup>)Serialize.DeserializeXMLStream(stream, typeof(List<ItemSetup>), itemSerializeTypes);
			stream = TitleContainer.OpenStream("Content/XSJoin.xml");
			var weaponBulletJoinSetup = (List<WeaponBulletJoinSetup>)Serialize.DeserializeXMLStream(stream, typeof(List<WeaponBulletJoinSetup>), joinSerializeTypes);
			
			// Branch order matters: more specific setups are tested before their bases, so an
			// EnergyWeaponSetup becomes an EnergyWeapon and not a plain RangeWeapon. Setups
			// matching no branch, and weapon setups that are not range weapons, are not registered
			// by this loop.
			foreach(var i in itemSetupList)
			{
				if(i is VoxelItemSetup)
				{
					AddItem(i.ID, new VoxelStackItem(i as VoxelItemSetup));
				}
				else if(i is WeaponSetup)
				{
					if(i is RangeWeaponSetup)
					{
						var r = i as RangeWeaponSetup;
						var w = new List<int>();
						
						// Collects the bullet ids in join-file order; a weapon with no joins gets
						// an empty array.
						foreach(var j in weaponBulletJoinSetup)
							if(j.WeaponID == r.ID)
								w.Add(j.BulletID);
						
						r.BulletIDs = w.ToArray();
						
						if(i is EnergyWeaponSetup)
							AddItem(i.ID, new EnergyWeapon(r as EnergyWeaponSetup));
						else if(i is RangeWeaponSetup)
							AddItem(i.ID, new RangeWeapon(r));
					}
				}
				else if(i is BulletSetup)
				{
					AddItem(i.ID, new Bullet(i as BulletSetup));
				}
				else if(i is ArmorSetup)
				{
					var a = i as ArmorSetup;
					
					// The HasJetpack flag alone decides between Jetpack and plain Armor for the
					// same setup type.
					if(a.HasJetpack)
						AddItem(i.ID, new Jetpack(a));
					else
						AddItem(i.ID, new Armor(a));
				}
			}
			
			// Defaults are assigned only after loading, so they are unset until Initialize has
			// run.
			DefaultArmor = 10100;
			DefaultHelmet = 10010;
			DefaultSecondary = 20001;
		}
		
		public override BaseItem GetItem(int itemId)
		{
			// Each weapon fetched through here gets a fresh crosshair object, replacing any it
			// already held. A type with no case below leaves Crosshairs as it was.
			BaseItem item = base.GetItem(itemId);
			
			Weapon weapon = item as Weapon;
			if(weapon != null)
			{
				AddCrosshairs(weapon);
			}
			
			return item;
		}
		
		private void AddCrosshairs(Weapon weapon)
		{
			switch(weapon.CrossHairType)
			{
			case CrossHairType.Kmer:
				weapon.Crosshairs = new Prilerel.Items.Tools.Crosshairs(CrossHairResource.Diamond);
				return;
			case CrossHairType.NewSpike:
				weapon.Crosshairs = new EnergyCrosshairs();
				return;
			case CrossHairType.Round:
				weapon.Crosshairs = new Prilerel.Items.Tools.Crosshairs(CrossHairResource.Round);
				return;
			case CrossHairType.Round2:
				weapon.Crosshairs = new Prilerel.Items.Tools.Crosshairs(CrossHairResource.Round2);
				return;
			case CrossHairType.Squared:
				weapon.Crosshairs = new Prilerel.Items.Tools.Crosshairs(CrossHairResource.Square);
				return;
			case CrossHairType.Triangle:
				weapon.Crosshairs = new Prilerel.Items.Tools.Crosshairs(CrossHairResource.Triangle);
				return;
			case CrossHairType.TShape:
				weapon.Crosshairs = new Prilerel.Items.Tools.Crosshairs(CrossHairResource.InnerRings);
				return;
			case CrossHairType.TShapeOld:
				weapon.Crosshairs = new Prilerel.Items.Tools.Crosshairs(CrossHairResource.OuterRings);
				return;
			case CrossHairType.TShapeOld2:
				weapon.Crosshairs = new Prilerel.Items.Tools.Crosshairs(CrossHairResource.OuterRings2);
				return;
			default:
				return;
			}
		}
		
		public static IClassItem GetItemCopy(int itemId)
		{
			XenoSquadItemFactory factory = ItemFactory.Factory as XenoSquadItemFactory;
			return factory.GetItem_ReadOnly(itemId) as IClassItem;
		}
		
		/// <summary>
		/// Returns model gear whose EquipmentType shares at least one flag bit with the requested
		/// mask. If the factory is not this class, the list is empty.
		/// </summary>
		public static IEnumerable<ModelGear> GetGear(ItemSetup.EquipmentType equipmentType, long equipmentCode, bool firstItem)
		{
			var list = new List<ModelGear>(20);
			
			var factory = ItemFactory.Factory as XenoSquadItemFactory;
			if(factory != null)
			{
				foreach(var item in factory.Items.Values)
				{
					var modelGear = item as ModelGear;
					if(modelGear != null)
					{
						var itemEquipmentType = modelGear.EquipmentType;
						if((itemEquipmentType & equipmentType) != 0)
						{
							if(firstItem)
							{
								// firstItem keeps only the first item per exact EquipmentType
								// value, in the order Items.Values yields them. With a mask
								// covering A and B and items A1, A2, B1, the result is A1 and B1.
								if(!list.Any(x=>x.EquipmentType == itemEquipmentType))
									list.Add(modelGear);
							}
							else
							{
								// Otherwise every matching item is kept except those flagged
								// MainItem.
								if(!modelGear.MainItem)
									list.Add(modelGear);
							}
						}
					}
				}
			}
			
			return list;
		}
	}
}
