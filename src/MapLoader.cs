/*
 * Reads game data from XML files whose root element is Map and places each definition into shared
 * static or singleton stores: mechs, weapons, projectiles, meshes, scenarios, GUI screens, rule
 * tables, AI costs, options and map cells. Load parses one file and hands each top-level child
 * element to a dedicated loader chosen by element name. Each loader walks its own children in
 * document order and builds a template. Attribute values are read by position rather than by name,
 * so the order of attributes in the XML matters. Texture names met along the way are queued in
 * Loading.TextureList, and Files and Dir entries queue further XML files in Loading.FileList.
 */
using System;
using System.Xml;
using System.Globalization;
using Microsoft.DirectX;
using System.Drawing;
namespace EvreRa
{
	/// <summary>
	/// Holds no state of its own, so one instance can load any number of files; all results go into
	/// the stores of other classes.
	/// </summary>
	public class MapLoader {
	    public MapLoader() {
	    }

		/// <summary>
		/// Tells LoadHeatModifier which of the four Rules heat lists a Mod entry is added to.
		/// </summary>
		enum EHeatModType {
            eAttack,
            eMove,
            eShutdown,
            eAmmoExplode,
		}

		/// <summary>
		/// Expects exactly "x,y,z", with a point for decimals whatever the current culture. Fewer
		/// than three parts throws IndexOutOfRangeException.
		/// </summary>
		Vector3 LoadVector(XmlAttribute val) {
			String text = val.InnerText;
			String[] parts = text.Split(',');

			return new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// Like LoadVector but for "x,y". Parts beyond the second are ignored; fewer than two
		/// throws IndexOutOfRangeException.
		/// </summary>
		Vector2 LoadVector2(XmlAttribute val) {
			String text = val.InnerText;
			String[] parts = text.Split(',');

			return new Vector2(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture));
		}

		/// <summary>
		/// The comparison ignores case, so "True" and "TRUE" give true, and any other text, such as
		/// "yes" or "1", gives false rather than an error.
		/// </summary>
		bool LoadBoolean(XmlAttribute val) {
			String text = val.InnerText.ToLower();
			return (text == "true");
		}

		/// <summary>
		/// Takes components in the range 0 to 1 and scales them to bytes, truncating. For example
		/// "1,0.5,0" gives (255, 127, 0), because 127.5 is cast down to 127. A component above 1
		/// goes past 255, which Color.FromArgb rejects with an ArgumentException. Alpha is always
		/// 255.
		/// </summary>
		Color LoadColour(XmlAttribute val) {
			Vector3 col = LoadVector(val);

			return Color.FromArgb((int)(col.X * 255), (int)(col.Y * 255), (int)(col.Z * 255));
		}

		/// <summary>
		/// Attributes are taken by position: the first is an "r,g,b" colour in the range 0 to 1,
		/// the second a float size and the third an "x,y,z" attenuation vector. All three must be
		/// present.
		/// </summary>
		Lighting.Light LoadLight(XmlAttributeCollection vals) {
			Lighting.Light light = new Lighting.Light();
			Vector3 color = LoadVector(vals[0]);
			light.color = Color.FromArgb((int)(color.X * 255), (int)(color.Y * 255), (int)(color.Z * 255));
			light.size = LoadFloat(vals[1]);
			light.attenuation = LoadVector(vals[2]);

			return light;
		}

		/// <summary>
		/// The first attribute is the "r,g,b" colour and the second the size, read by position as
		/// in LoadLight.
		/// </summary>
		Dots.DotTemplate LoadDot(XmlAttributeCollection vals) {
			Dots.DotTemplate dot = new Dots.DotTemplate();
			Vector3 color = LoadVector(vals[0]);
			dot.size = LoadFloat(vals[1]);
			dot.colour = Color.FromArgb((int)(color.X * 255), (int)(color.Y * 255), (int)(color.Z * 255));

			return dot;
		}

		float LoadFloat(XmlAttribute val) {
			return float.Parse(val.InnerText, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Unlike the float readers, this parses with the current culture and accepts no decimals,
		/// so "3.0" throws a FormatException.
		/// </summary>
		int LoadInt(XmlAttribute val) {
			return int.Parse(val.InnerText);
		}

		/// <summary>
		/// Builds one weapon template from its child elements and appends it to Weapon.templates; a
		/// repeated element overwrites the earlier value. Laser, MultMissiles, MachineGun and
		/// SingleDamage act as flags set by the element's presence alone, and their attributes are
		/// not read.
		/// </summary>
		void LoadWeapon(XmlNode obj) {
			Weapon.WeaponTemplate template = new Weapon.WeaponTemplate();
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					template.name = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "DisplayName" ) {
					template.displayName = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Sound" ) {
					template.soundName = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Timeout" ) {
					template.timeout = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Heat" ) {
					template.heat = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "MaxShots" ) {
					template.maxShots = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "MinRange" ) {
					template.minRange = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "ShortRange" ) {
					template.shortRange = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "MediumRange" ) {
					template.mediumRange = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "LongRange" ) {
					template.longRange = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Projectile" ) {
					template.projectile = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Laser" ) {
					template.laser = true;
				}
				else if( nodes.Name == "SingleMelee" ) {
					// SingleMelee and DoubleMelee write the same field, so whichever of the two
					// comes later in the file decides the value, 1 or 2.
					template.melee = 1;
				}
				else if( nodes.Name == "DoubleMelee" ) {
					template.melee = 2;
				}
				else if( nodes.Name == "MultMissiles" ) {
					template.multiMissiles = true;
				}
				else if( nodes.Name == "MachineGun" ) {
					template.machineGun = true;
				}
				else if( nodes.Name == "SingleDamage" ) {
					template.singleDamage = true;
				}
				else if( nodes.Name == "FiringDelay" ) {
					template.firingDelay = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Slots" ) {
					template.slots = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "AmmoShots" ) {
					template.ammoShots = LoadInt( nodes.Attributes[ 0 ] );
				}
			}

			Debug.instance.AddLog( "- loaded weapon " + template.name );
			Weapon.templates.Add( template );
		}

		/// <summary>
		/// Adds one Item to the given scenario container. Only the first attribute of each child is
		/// read. A Colour child is accepted but not stored, and TheTarget is a presence flag.
		/// </summary>
		void LoadItem(XmlNode obj, Scenario.Container container) {
			Scenario.Item item = new Scenario.Item();
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Type" ) {
					item.type = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Position" ) {
					item.position = LoadVector( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Angle" ) {
					item.angle = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Timeout" ) {
					item.timeout = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if (nodes.Name == "Colour") {
				}
				else if (nodes.Name == "Clan") {
					item.clan = nodes.Attributes[0].InnerText;
				}
				else if (nodes.Name == "TheTarget") {
					item.theTarget = true;
				}
			}

			container.items.Add( item );
		}

		/// <summary>
		/// Walks a directory tree and queues every file ending in ".xml" for loading, tagged with a
		/// mod name. Level starts at 0 from LoadFiles and is raised on entry, so only the direct
		/// subdirectories of the starting directory, seen at level 1, each register a GameSetup.Mod
		/// named after the folder. Deeper folders are recursed into without adding a mod.
		/// </summary>
		void LoadDir(String name, int level) {
			Debug.instance.AddLog("loading dir " + name);
			level++;

			String[] dirs = null;
			// Any failure while listing or recursing into subdirectories is swallowed, so an
			// unreadable branch is skipped while this directory's own files are still gathered
			// below.
			try {
			    dirs = System.IO.Directory.GetDirectories(name);
				foreach (String d in dirs) {
					if (level <= 1) {
						String nameOnly = d;

						// get the part of the directory after the last slash, and set it as the current add-on
						// so i can set the correct path when loading
						int pos = nameOnly.LastIndexOf('\\');
						nameOnly = nameOnly.Substring(pos + 1);
						GameSetup.instance.Mods.Add(new GameSetup.Mod(nameOnly));
					}
					// Recursion runs before this directory's own files are listed. A mod folder is
					// therefore registered, and its whole subtree walked, while it is the newest
					// entry in Mods.
					LoadDir(d, level);
				}
			} catch { 
			}

			String[] files = null;
			try {
				files = System.IO.Directory.GetFiles(name);
			}catch (Exception) {
				// If the directory cannot be listed, nothing is queued for it and the walk simply
				// returns to the caller.
				return;
			}

			// Files are tagged with the most recently added Mod. Indexing with Count - 1 requires
			// at least one Mod to be in the list already, or this line throws.
			GameSetup.Mod mod = (GameSetup.Mod)GameSetup.instance.Mods[GameSetup.instance.Mods.Count - 1];
			foreach (String s in files) {
			    // The suffix match is case-sensitive, so "MAP.XML" is not queued.
			    if (s.EndsWith(".xml"))
			    {
			        Loading.FileList.Add(new Loading.File(s, mod.name));
			    }
			}
		}

		/// <summary>
		/// A File child queues one path without a mod name; a Dir child starts a directory walk at
		/// level 0, which makes its first-level folders into mods.
		/// </summary>
		void LoadFiles(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "File" ) {
					Loading.FileList.Add( new Loading.File( nodes.Attributes[ 0 ].InnerText ) );
				}
				else if( nodes.Name == "Dir" ) {
					LoadDir( nodes.Attributes[ 0 ].InnerText, 0 );
				}
			}
		}

		/// <summary>
		/// Writes each recognised element into the Options singleton, leaving settings that are
		/// absent from the file unchanged.
		/// </summary>
		void LoadOptions(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "UserName" ) {
					Options.instance.UserName = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "GameName" ) {
					Options.instance.GameName = nodes.Attributes[ 0 ].InnerText;
				}
                else if (nodes.Name == "RandomPilots")
                {
                    Options.instance.RandomPilots = LoadBoolean(nodes.Attributes[0]);
                }
				else if (nodes.Name == "Tons") {
					Options.instance.Tons = LoadInt(nodes.Attributes[0]);
				}
                else if (nodes.Name == "WorldType")
                {
                    Options.instance.WorldType = nodes.Attributes[0].InnerText;
                }
                else if (nodes.Name == "Mods")
                {
                    // A Mods element with no attribute is allowed and adds nothing.
                    if (nodes.Attributes.Count > 0)
                    {
                        // The list is separated by '^', and empty pieces are dropped:
                        // "Base^^Extra^" adds "Base" and "Extra". Entries are appended to
                        // SelectedMods without any check for duplicates already in the list.
                        String[] mods = nodes.Attributes[0].InnerText.Split('^');
                        foreach (String m in mods)
                        {
                            if (m.Length > 0)
                            {
                                Options.instance.SelectedMods.Add(m);
                            }
                        }
                    }
                }
                else if (nodes.Name == "OnlinePort")
                {
                    Options.instance.OnlinePort = nodes.Attributes[0].InnerText;
                }
                else if (nodes.Name == "SetHostPrePort")
                {
                    Options.instance.SetHostPrePort = LoadBoolean(nodes.Attributes[0]);
                }
                else if (nodes.Name == "SetHostPostPort")
                {
                    Options.instance.SetHostPostPort = LoadBoolean(nodes.Attributes[0]);
                }
                else if (nodes.Name == "SetClientPort")
                {
                    Options.instance.SetClientPort = LoadBoolean(nodes.Attributes[0]);
                }
			}

			Debug.instance.AddLog( "- loaded options" );
		}

		/// <summary>
		/// Copies AI path and score costs into the GlobalAI singleton. All of them are integers
		/// except DamageMultiplierCost and DeathCost, which are parsed as floats.
		/// </summary>
		void LoadAI(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "TargetBlockedHexCost" ) {
					GlobalAI.instance.targetBlockedHexCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "EnemyBlockingHexCost" ) {
					GlobalAI.instance.enemyBlockingHexCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "NextToFallenEnemyCost" ) {
					GlobalAI.instance.nextToFallenEnemyCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "DestinationIsTreeCost" ) {
					GlobalAI.instance.destinationIsTreeCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "WarmWaterHexCost" ) {
					GlobalAI.instance.warmWaterHexCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "HotWaterHexCost" ) {
					GlobalAI.instance.hotWaterHexCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "VeryHotWaterHexCost" ) {
					GlobalAI.instance.veryHotWaterHexCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "DamagedEngineWaterHexCost" ) {
					GlobalAI.instance.damagedEngineWaterHexCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "VeryDamagedEngineWaterHexCost" ) {
					GlobalAI.instance.veryDamagedEngineWaterHexCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "ColdWaterHexCost" ) {
					GlobalAI.instance.coldWaterHexCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "ColdWaterUnhealthyPilotHexCost" ) {
					GlobalAI.instance.coldWaterUnhealthyPilotHexCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "DamageMultiplierCost" ) {
					GlobalAI.instance.damageMultiplierCost = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "DeathCost" ) {
					GlobalAI.instance.deathCost = LoadFloat( nodes.Attributes[ 0 ] );
				}
			}

			Debug.instance.AddLog( "- loaded ai" );
		}

		/// <summary>
		/// Builds one named hit table. Each Roll child gives an integer roll in its first attribute
		/// and a location name in its second, kept in file order, and the table is then appended to
		/// HitLocations.instance.Locations.
		/// </summary>
		void LoadHitLocations(XmlNode obj) {
			HitLocations.HitTable hitTable = new HitLocations.HitTable();
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					hitTable.name = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Roll" ) {
					HitLocations.Location loc = new EvreRa.HitLocations.Location();
					loc.roll = LoadInt( nodes.Attributes[ 0 ] );
					loc.location = nodes.Attributes[ 1 ].InnerText;
					hitTable.list.Add( loc );
				}
			}

			Debug.instance.AddLog( "- loaded hitlocation " + hitTable.name );
			HitLocations.instance.Locations.Add( hitTable );
		}

		/// <summary>
		/// Color is kept as a raw Vector3 here and not converted to a Color, unlike LoadColour.
		/// </summary>
		void LoadPlayer(XmlNode obj) {
			Scenario.PlayerType pt = new Scenario.PlayerType();
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					pt.name = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Home" ) {
					pt.home = LoadBoolean( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Color" ) {
					pt.color = LoadVector( nodes.Attributes[ 0 ] );
				}
			}

			Debug.instance.AddLog( "- loaded player " + pt.name );
			Scenario.instance.PlayerTypes.Add( pt );
		}

		/// <summary>
		/// BaseColor goes through LoadColour and so expects components from 0 to 1. RandomPick is a
		/// presence flag whose attribute is not read.
		/// </summary>
		void LoadWorldType(XmlNode obj) {
			Scenario.WorldType worldType = new Scenario.WorldType();
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					worldType.name = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "BaseColor" ) {
					worldType.baseColor = LoadColour( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "LightWoodsDensity" ) {
					worldType.lightWoodsDensity = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "HeavyWoodsDensity" ) {
					worldType.heavyWoodsDensity = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "WaterDensity" ) {
					worldType.waterDensity = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if (nodes.Name == "RandomPick")
				{
				    worldType.randomPick = true;
				}
			}

			Debug.instance.AddLog( "- loaded world " + worldType.name );
			Scenario.instance.WorldTypes.Add( worldType );
		}

		/// <summary>
		/// Builds one scenario container. Its Item children are added through LoadItem in file
		/// order, and the container is then inserted into Scenario.instance.Items by the first
		/// letter of its name.
		/// </summary>
		void LoadScenario(XmlNode obj) {
			Scenario.Container container = new Scenario.Container();
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					container.name = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Description" ) {
					container.description = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Item" ) {
					LoadItem( nodes, container );
				}
				else if( nodes.Name == "HomeClan" ) {
					container.homeClan = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "WorldType" ) {
					container.worldType = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Time" ) {
					container.time = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Map" ) {
					container.map = nodes.Attributes[ 0 ].InnerText;
				}
                else if (nodes.Name == "Random")
                {
                    container.randomTons = LoadInt(nodes.Attributes[0]);
                }
			}

			Debug.instance.AddLog( "- loaded scenario " + container.name );

			// sort
			if (Scenario.instance.Items.Count > 0)
			{
				int c = 0;
				foreach(Scenario.Container other in Scenario.instance.Items) {
					if (other.name[0] > container.name[0])
					{
						Scenario.instance.Items.Insert(c, container);
						// Returning here, straight after the insertion, means the loop never
						// continues over the list it has just changed, and it skips the append
						// below.
						return;
					}
					c++;
			    }
			}
			
			// Reached when the list is empty or no existing name starts with a greater character,
			// so the container goes last.
			Scenario.instance.Items.Add( container );
		}

		/// <summary>
		/// Mesh and Skeleton elements share this loader, and skeleton only sets isSkeleton. Every
		/// Distance child adds a Simple entry holding a distance (first attribute) and an amount
		/// (second attribute), kept in file order.
		/// </summary>
		void LoadMesh(XmlNode obj, bool skeleton) {
			Meshes.Instance mesh = new Meshes.Instance();
			mesh.isSkeleton = skeleton;
			foreach(XmlNode child in obj.ChildNodes) {
				if( child.Name == "Name" ) {
					mesh.name = child.Attributes[ 0 ].InnerText;
				}
				else if( child.Name == "Path" ) {
					mesh.path = child.Attributes[ 0 ].InnerText;
				}
				else if( child.Name == "Scale" ) {
					mesh.scale = LoadVector( child.Attributes[ 0 ] );
				}
				else if( child.Name == "Distance" ) {
					Meshes.Simple simple = new Meshes.Simple();
					simple.dist = LoadFloat( child.Attributes[ 0 ] );
					simple.amount = LoadFloat( child.Attributes[ 1 ] );
					mesh.simples.Add( simple );
				}
			}

			Debug.instance.AddLog( "- loaded mesh " + mesh.name );
			Meshes.AddInstance( mesh );
		}

		/// <summary>
		/// Builds a projectile template for Missile.templates. Light and Dot pass the whole
		/// attribute collection on to positional readers, while Trail both sets the trail flag and
		/// reads the trail colour from its first attribute.
		/// </summary>
		void LoadProjectile(XmlNode obj) {
			Missile.Template temp = new Missile.Template();
			foreach(XmlNode child in obj.ChildNodes) {
				if( child.Name == "Name" ) {
					temp.name = child.Attributes[ 0 ].InnerText;
				}
				else if( child.Name == "Speed" ) {
					temp.speed = LoadFloat( child.Attributes[ 0 ] );
				}
				else if( child.Name == "Width" ) {
					temp.width = LoadFloat( child.Attributes[ 0 ] );
				}
				else if( child.Name == "Length" ) {
					temp.length = LoadFloat( child.Attributes[ 0 ] );
				}
				else if( child.Name == "Damage" ) {
					temp.damage = LoadFloat( child.Attributes[ 0 ] );
				}
				else if( child.Name == "Colour" ) {
					temp.colour = LoadColour( child.Attributes[ 0 ] );
				}
				else if( child.Name == "Light" ) {
					temp.light = LoadLight( child.Attributes );
				}
				else if( child.Name == "Dot" ) {
					temp.dot = LoadDot( child.Attributes );
				}
				else if( child.Name == "Model" ) {
					temp.model = child.Attributes[ 0 ].InnerText;
				}
				else if( child.Name == "Texture" ) {
					temp.texture = child.Attributes[ 0 ].InnerText;
					// Texture names are also queued in Loading.TextureList, so they are in that
					// list along with every other texture gathered during loading.
					Loading.TextureList.Add( temp.texture );
				}
				else if( child.Name == "Trail" ) {
					temp.trail = true;
					temp.trailColour = LoadColour( child.Attributes[ 0 ] );
				}
				else if( child.Name == "HitTable" ) {
					temp.hitTable = child.Attributes[ 0 ].InnerText;
				}
				else if( child.Name == "UsePunchDamage" ) {
					temp.punchDamage = true;
				}
				else if( child.Name == "UseKickDamage" ) {
					temp.kickDamage = true;
				}
			}

			Debug.instance.AddLog( "- loaded projectile " + temp.name );
			Missile.templates.Add( temp );
		}

		/// <summary>
		/// Fills one line of map cells. The first attribute is the line index x, and the second is
		/// a comma list whose entries go to z = 0, 1, 2 and so on. A "." stands for 0. For x = 2
		/// and "3,.,5", the calls are GetAt(0,2).AddType(3), GetAt(1,2).AddType(0) and
		/// GetAt(2,2).AddType(5).
		/// </summary>
		void LoadMapRow(XmlNode obj) {
			int x = LoadInt( obj.Attributes[ 0 ] );
			String line = obj.Attributes[1].InnerText;
			String[] parts = line.Split( ',' );

			int z = 0;
			foreach(String part in parts) {
				Map.Element el = Map.GetAt( z, x );
				// When GetAt returns null, the entry is skipped but z still advances, so the later
				// entries keep their positions.
				if( el != null ) {
					int val = 0;
					if( part != "." ) {
						// Any entry other than "." must be an integer; spaces or empty entries, as
						// in "1,,2", throw FormatException.
						val = int.Parse( part );
					}
					el.AddType( val );
				}
				z++;
			}
		}

		/// <summary>
		/// Builds one mech body location and its template. Each Item child named exactly "JumpJet"
		/// increments the caller's counter through the ref parameter, and every item name, jump
		/// jets included, is added to loc.Items.
		/// </summary>
		Location LoadLocation(XmlNode obj, ref int jumpJets) {
			Location loc = new Location();
			loc.template = new Location.Template();
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					loc.template.name = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "DisplayName" ) {
					loc.template.displayName = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Armor" ) {
					loc.Armour = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Structure" ) {
					loc.Structure = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Item" ) {
					String name = nodes.Attributes[ 0 ].InnerText;
					if( name == "JumpJet" ) {
						jumpJets++;
					}
					loc.Items.Add( name );
				}
				else if( nodes.Name == "DamageTransfer" ) {
					loc.template.damageTransfer = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "WeaponOffset" ) {
					loc.template.offset = LoadVector( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "LinkedTo" ) {
					loc.template.linkedTo = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Mesh" ) {
					loc.template.mesh = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "FiringBone" ) {
					loc.template.firingBone = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "ArmorHitTexture" ) {
					loc.template.armorHitTexture = nodes.Attributes[ 0 ].InnerText;
					// Queues the value read back through the location's ArmorHitTexture property,
					// not the raw attribute text stored just above.
					Loading.TextureList.Add( loc.ArmorHitTexture );
				}
				else if( nodes.Name == "StructureHitTexture" ) {
					loc.template.structureHitTexture = nodes.Attributes[ 0 ].InnerText;
					Loading.TextureList.Add( loc.StructureHitTexture );
				}
			}

			return loc;
		}

		void EditBox(Gui.ScreenTemplate screen, XmlNode obj) {
		}

		/// <summary>
		/// A pane or text whose name already exists on the screen is fetched and edited, and only a
		/// new one is added to the list. Name has to come first: any property read before it meets
		/// a null pane and throws.
		/// </summary>
		void LoadPane(Gui.ScreenTemplate screen, XmlNode obj) {
			Gui.ScreenTemplate.Pane pane = null;
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					pane = screen.getPane( nodes.Attributes[ 0 ].InnerText );
					if( pane == null ) {
						pane = new Gui.ScreenTemplate.Pane();
						pane.name = nodes.Attributes[ 0 ].InnerText;
					}
				}
				else if( nodes.Name == "Position" ) {
					pane.position = LoadVector2( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Size" ) {
					pane.size = LoadVector2( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Texture" ) {
					pane.texture = nodes.Attributes[ 0 ].InnerText;
					Loading.TextureList.Add( pane.texture );
				}
				else if( nodes.Name == "Sound" ) {
					pane.sound = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Click" ) {
					pane.click = LoadBoolean( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Crop" ) {
					pane.crop = LoadBoolean( nodes.Attributes[ 0 ] );
				}
                else if (nodes.Name == "Colour")
                {
                    Color col = LoadColour(nodes.Attributes[0]);
                    // The colour is stored as a packed ARGB integer, with alpha always 255 from
                    // LoadColour.
                    pane.colour = col.ToArgb();
                }
			}

			// Contains guards the existing-pane case, where the pane fetched by name is already in
			// the list and must not be added twice.
			if( !screen.panes.Contains( pane ) )
				screen.panes.Add( pane );
		}

		/// <summary>
		/// Works like LoadPane but for texts looked up with getText. Name also has to come first
		/// here, or text is null and the next property throws. Colour keeps a Color value rather
		/// than a packed integer.
		/// </summary>
		void LoadText(Gui.ScreenTemplate screen, XmlNode obj) {
			Gui.ScreenTemplate.Text text = null;
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					text = screen.getText( nodes.Attributes[ 0 ].InnerText );

					if( text == null ) {
						text = new Gui.ScreenTemplate.Text();
						text.name = nodes.Attributes[ 0 ].InnerText;
					}
				}
				// This test starts a new if rather than continuing the Name branch. For a Name
				// node it simply finds no match, so the result is the same.
				if( nodes.Name == "Text" ) {
					text.text = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Position" ) {
					text.position = LoadVector2( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Size" ) {
					text.size = LoadVector2( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Colour" ) {
					text.colour = LoadColour( nodes.Attributes[ 0 ] );
				}
			}

			if( !screen.text.Contains( text ) )
				screen.text.Add( text );
		}

		/// <summary>
		/// An existing screen template with the same name is reused and extended with further panes
		/// and texts, and only a new one is added to Gui.templates. The Name element must come before
		/// Pane and Text, or those receive a null screen.
		/// </summary>
		void LoadScreen(XmlNode obj) {
			Gui.ScreenTemplate screen = null;
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					screen = Gui.FindScreenTemplate( nodes.Attributes[ 0 ].InnerText );

					if( screen == null ) {
						screen = new Gui.ScreenTemplate();
						screen.name = nodes.Attributes[ 0 ].InnerText;
					}
				}
				else if( nodes.Name == "Pane" ) {
					LoadPane( screen, nodes );
				}
				else if( nodes.Name == "Text" ) {
					LoadText( screen, nodes );
				}
			}

			// A Screen element with no Name leaves screen null, and the name read here throws
			// NullReferenceException.
			Debug.instance.AddLog( "- loaded screen " + screen.name );
			if( !Gui.templates.Contains( screen ) )
				Gui.templates.Add( screen );
		}

		/// <summary>
		/// The first attribute is the heat level and the second the modifier, both floats read by
		/// position. Type picks the Rules list that gets the entry, and each list grows in file
		/// order with no sorting or duplicate check.
		/// </summary>
		void LoadHeatModifier(XmlNode obj, EHeatModType type) {
			Rules.HeatModifier mod = new EvreRa.Rules.HeatModifier();
			mod.heat = LoadFloat( obj.Attributes[ 0 ] );
			mod.modifier = LoadFloat( obj.Attributes[ 1 ] );

			if( type == EHeatModType.eAttack ) {
				Rules.instance.HeatToHitModifiers.Add( mod );
			}
			else if( type == EHeatModType.eMove ) {
				Rules.instance.HeatMovementModifiers.Add( mod );
			}
			else if( type == EHeatModType.eShutdown ) {
				Rules.instance.HeatShutdownModifiers.Add( mod );
			}
			else if( type == EHeatModType.eAmmoExplode ) {
				Rules.instance.HeatAmmoExplodeModifiers.Add( mod );
			}
		}

		/// <summary>
		/// Only Mod children are used; other elements inside the group are ignored.
		/// </summary>
		void LoadHeatModifiers(XmlNode obj, EHeatModType type) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Mod" ) {
					LoadHeatModifier( nodes, type );
				}
			}

			Debug.instance.AddLog( "- loaded heat modifier" );
		}

		/// <summary>
		/// Each Mod is an item name (first attribute) and an integer modifier (second attribute),
		/// appended to Rules.instance.PilotingModifiers.
		/// </summary>
		void LoadPilotingSkillModifiers(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Mod" ) {
					Rules.PilotingModifier mod = new EvreRa.Rules.PilotingModifier();
					mod.item = nodes.Attributes[ 0 ].InnerText;
					mod.modifier = LoadInt( nodes.Attributes[ 1 ] );
					Rules.instance.PilotingModifiers.Add( mod );
				}
			}

			Debug.instance.AddLog( "- loaded modifiers" );
		}

		/// <summary>
		/// Each Roll gives an integer roll and an integer percent, read by position and appended in
		/// file order.
		/// </summary>
		void LoadD6Percentages(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Roll" ) {
					Rules.D6Percentage p = new EvreRa.Rules.D6Percentage();
					p.roll = LoadInt( nodes.Attributes[ 0 ] );
					p.percent = LoadInt( nodes.Attributes[ 1 ] );
					Rules.instance.D6Percentages.Add( p );
				}
			}

			Debug.instance.AddLog( "- loaded percentages" );
		}

		/// <summary>
		/// Each Hits child maps a missile count (first attribute) to a comma list of integers
		/// (second attribute). For example count 4 with "1,2,2,3" adds the hits 1, 2, 2 and 3 in
		/// that order. An empty entry, as in "1,,2", throws FormatException.
		/// </summary>
		void LoadMultiMissileHits(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Hits" ) {
					Rules.MissileHits mHit = new EvreRa.Rules.MissileHits();
					mHit.missileCount = LoadInt( nodes.Attributes[ 0 ] );
					String[] hits = nodes.Attributes[1].InnerText.Split(',');
					foreach(String hit in hits) {
						mHit.hits.Add( int.Parse( hit ) );
					}

					Rules.instance.MissileHitTable.Add( mHit );
				}
			}

			Debug.instance.AddLog( "- loaded multi missile hits" );
		}

		/// <summary>
		/// Uses the same roll and percent shape as LoadD6Percentages but fills
		/// RandomPilotingSkills.
		/// </summary>
		void LoadRandomPilotingSkills(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Roll" ) {
					Rules.D6Percentage p = new EvreRa.Rules.D6Percentage();
					p.roll = LoadInt( nodes.Attributes[ 0 ] );
					p.percent = LoadInt( nodes.Attributes[ 1 ] );
					Rules.instance.RandomPilotingSkills.Add( p );
				}
			}

			Debug.instance.AddLog( "- loaded piloting skills" );
		}

		/// <summary>
		/// Uses the same roll and percent shape again, filling RandomGunnerySkills.
		/// </summary>
		void LoadRandomGunnerySkills(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Roll" ) {
					Rules.D6Percentage p = new EvreRa.Rules.D6Percentage();
					p.roll = LoadInt( nodes.Attributes[ 0 ] );
					p.percent = LoadInt( nodes.Attributes[ 1 ] );
					Rules.instance.RandomGunnerySkills.Add( p );
				}
			}

			Debug.instance.AddLog( "- loaded gunnery skills" );
		}

		void LoadNames(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					Names.instance.addName( nodes.Attributes[ 0 ].InnerText );
				}
			}

			Debug.instance.AddLog( "- loaded names" );
		}

		/// <summary>
		/// Image may appear many times, and each one appends to the clan's image list; Name and Id
		/// overwrite any earlier value.
		/// </summary>
		void LoadClan(XmlNode obj) {
			Clan clan = new Clan();
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					clan.Name = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Id" ) {
					clan.Id = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Image" ) {
					clan.Images.Add( nodes.Attributes[ 0 ].InnerText );
				}
			}

			Clan.addClan( clan );
		}

		void LoadClans(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Clan" ) {
					LoadClan( nodes );
				}
			}

			Debug.instance.AddLog( "- loaded clans" );
		}

		/// <summary>
		/// The template comes from Dots.getExplosionTemplate by name, and that name is also written
		/// back onto it. Name must be the first child, because every other branch writes to temp,
		/// and temp stays null until Name has been read.
		/// </summary>
		void LoadDotExplosionTemplate(XmlNode obj) {
			Dot.ExplosionTemplate temp = null;
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					String name = nodes.Attributes[ 0 ].InnerText;
					temp = EvreRa.Dots.getExplosionTemplate( name );
					temp.name = name;
				}
				else if( nodes.Name == "Amount" ) {
					temp.amount = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Width" ) {
					temp.width = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Speed" ) {
					temp.speed = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "BaseLife" ) {
					temp.baseLife = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "RandLife" ) {
					temp.randLife = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Size" ) {
					temp.size = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Gravity" ) {
					temp.gravity = LoadVector( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Colour" ) {
					temp.color = LoadColour( nodes.Attributes[ 0 ] );
				}
			}

			Debug.instance.AddLog( "- loaded dot explosion template " + temp.name );
			// Whatever getExplosionTemplate returned is appended to Dot.explosionTemplates here
			// without checking whether it is already in that list.
			Dot.explosionTemplates.Add( temp );
		}

		/// <summary>
		/// A system template is a name plus an ordered list of template names taken from its
		/// Template children.
		/// </summary>
		void LoadDotSystemTemplate(XmlNode obj) {
			Dot.SystemTemplate temp = new EvreRa.Dot.SystemTemplate();
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					temp.name = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Template" ) {
					temp.templates.Add( nodes.Attributes[ 0 ].InnerText );
				}
			}

			Debug.instance.AddLog( "- loaded dot system template " + temp.name );
			Dot.systemTemplates.Add( temp );
		}

		/// <summary>
		/// Track names are sorted into three Music lists by element name; other child elements are
		/// ignored.
		/// </summary>
		void LoadMusic(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Action" ) {
					Music.ActionMusic.Add( nodes.Attributes[ 0 ].InnerText );
				}
				else if( nodes.Name == "Ambient" ) {
					Music.AmbientMusic.Add( nodes.Attributes[ 0 ].InnerText );
				}
				else if( nodes.Name == "FrontEnd" ) {
					Music.FrontEndMusic.Add( nodes.Attributes[ 0 ].InnerText );
				}
			}

			Debug.instance.AddLog( "- loaded music" );
		}

		/// <summary>
		/// Only queues texture names in Loading.TextureList; no texture is created here.
		/// </summary>
		void LoadTextures(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Texture" ) {
					Loading.TextureList.Add(nodes.Attributes[0].InnerText);
				}
			}

			Debug.instance.AddLog( "- loaded textures" );
		}

		/// <summary>
		/// Builds one terrain element template. The Color child needs two attributes, a minimum and
		/// a maximum, each a two-part vector. Model may appear many times and appends each name.
		/// MoveCost and LOSCost are integers, while Count is parsed as a float.
		/// </summary>
		void LoadMapElement(XmlNode obj) {
			World.MapElementTemplate mapElement = new World.MapElementTemplate();
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					mapElement.name = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Texture" ) {
					mapElement.texture = nodes.Attributes[ 0 ].InnerText;
				}
				else if (nodes.Name == "HexTexture") {
					mapElement.hexTexture = nodes.Attributes[0].InnerText;
				}
				else if( nodes.Name == "Count" ) {
					mapElement.count = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Radius" ) {
					mapElement.radius = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Color" ) {
					mapElement.minColor = LoadVector2( nodes.Attributes[ 0 ] );
					mapElement.maxColor = LoadVector2( nodes.Attributes[ 1 ] );
				}
				else if( nodes.Name == "Scale" ) {
					mapElement.scale = LoadVector2( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Model" ) {
					mapElement.models.Add( nodes.Attributes[ 0 ].InnerText );
				}
				else if( nodes.Name == "ForcedHeight" ) {
					mapElement.forcedHeight = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "RandomRotate" ) {
					mapElement.randomRotate = LoadBoolean( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "MoveCost" ) {
					mapElement.moveCost = LoadInt( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "LOSCost" ) {
					mapElement.losCost = LoadInt( nodes.Attributes[ 0 ] );
				}
                else if (nodes.Name == "ColorHex")
                {
                    mapElement.colorHex = LoadBoolean(nodes.Attributes[0]);
                }
			}

			Debug.instance.AddLog( "- loaded map element " + mapElement.name );
			World.instance.MapElementTemplates.Add( mapElement );
		}

		/// <summary>
		/// Each Mapping pairs an integer index (first attribute) with an element name (second
		/// attribute), appended to World.instance.MapElementMappings in file order.
		/// </summary>
		void LoadMapElementMappings(XmlNode obj) {
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Mapping" ) {
					World.MapElementMapping mapping = new World.MapElementMapping();
					mapping.index = LoadInt( nodes.Attributes[ 0 ] );
					mapping.name = nodes.Attributes[ 1 ].InnerText;
					World.instance.MapElementMappings.Add( mapping );
				}
			}

			Debug.instance.AddLog( "- loaded map element mappings" );
		}

		/// <summary>
		/// The template records Loading.CurrentMod at creation, so the mod current at that moment
		/// is the one tied to the mech.
		/// </summary>
		void LoadMech(XmlNode obj) {
			Mech.MechTemplate template = new Mech.MechTemplate();
			template.mod = Loading.CurrentMod;
			foreach(XmlNode nodes in obj.ChildNodes) {
				if( nodes.Name == "Name" ) {
					template.name = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Mesh" ) {
					// The attributes are name, "x,y,z" offset and "x,y,z" scale, all read by
					// position. LinkedMesh replaces the offset with an integer link in its second
					// attribute.
					Mech.ModelContainer model = new Mech.ModelContainer();
					model.name = nodes.Attributes[ 0 ].InnerText;
					model.offset = LoadVector( nodes.Attributes[ 1 ] );
					model.scale = LoadVector( nodes.Attributes[ 2 ] );
					template.models.Add( model );
				}
				else if( nodes.Name == "LinkedMesh" ) {
					Mech.ModelContainer model = new Mech.ModelContainer();
					model.name = nodes.Attributes[ 0 ].InnerText;
					model.linked = LoadInt( nodes.Attributes[ 1 ] );
					model.scale = LoadVector( nodes.Attributes[ 2 ] );
					template.models.Add( model );
				}
				else if( nodes.Name == "Skeleton" ) {
					template.skeleton = nodes.Attributes[ 0 ].InnerText;
				}
				else if( nodes.Name == "Weapon" ) {
					Mech.MechTemplate.WeaponContainer weapon = new Mech.MechTemplate.WeaponContainer();
					weapon.name = nodes.Attributes[ 0 ].InnerText;
					weapon.reference = nodes.Attributes[ 1 ].InnerText;
					template.weapons.Add( weapon );
				}
				else if( nodes.Name == "WalkRate" ) {
					template.walkRate = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "RunRate" ) {
					template.runRate = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "RotateSpeed" ) {
					template.rotateSpeed = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Weight" ) {
					template.weight = LoadFloat( nodes.Attributes[ 0 ] );
				}
				else if( nodes.Name == "Picture" ) {
					template.picture = nodes.Attributes[ 0 ].InnerText;
					Loading.TextureList.Add( template.picture );
				}
				else if( nodes.Name == "Location" ) {
					// The counter is fresh for each location, and the total is added to jumpRate.
					// Two JumpJet items in each of two locations raise jumpRate by 4 on top of any
					// value already set.
					int jumpJets = 0;
					Location loc = LoadLocation( nodes, ref jumpJets );
					template.locations.Add( loc );
					template.jumpRate += jumpJets;
				}
				else if( nodes.Name == "Texture" ) {
					template.texture = nodes.Attributes[ 0 ].InnerText;
					Loading.TextureList.Add( template.texture );
				}
			}

			Debug.instance.AddLog( "- loaded mech " + template.name );
			Mech.insertMechTemplate( template );
		}

		/// <summary>
		/// Returns false when the file cannot be read or parsed, with the reason logged, or when
		/// the root element is not Map. Otherwise it returns true. The try covers only the parse,
		/// so an exception thrown by any loader below, such as a bad number or a missing attribute,
		/// reaches the caller.
		/// </summary>
		public bool Load(String file) {
			XmlDocument doc = new XmlDocument();
			try {
			  doc.Load(file);
			} catch (Exception ex) {
				Debug.instance.AddLog(" - ERROR failed to load " + file + " : " + ex.Message);
				return false;
			}
			// The root element is examined, so an XML declaration or comment ahead of it is passed
			// over.
			XmlNode node = doc.DocumentElement;

			String name = node.Name;
			// The name match is case-sensitive, so a root named "map" gives false without logging
			// anything.
			if( name == "Map" ) {
				// go through all the xml!!!
				foreach(XmlNode nodes in node.ChildNodes) {
					if( nodes.Name == "Mech" ) {
						Debug.instance.AddLog( "loading mech..." );
						LoadMech( nodes );
					}
					else if( nodes.Name == "Weapon" ) {
						Debug.instance.AddLog( "loading weapon..." );
						LoadWeapon( nodes );
					}
					else if( nodes.Name == "Projectile" ) {
						Debug.instance.AddLog( "loading projectile..." );
						LoadProjectile( nodes );
					}
					else if( nodes.Name == "Row" ) {
						Debug.instance.AddLog( "loading map row..." );
						LoadMapRow( nodes );
					}
					else if( nodes.Name == "Size" ) {
						Debug.instance.AddLog( "resizing map" );
						// The two integer attributes are passed to Map.Resize in attribute order.
						// Because children are handled in file order, a Size element takes effect
						// at its own position relative to the Row elements around it.
						Map.Resize( LoadInt( nodes.Attributes[ 0 ] ), LoadInt( nodes.Attributes[ 1 ] ) );
					}
					else if( nodes.Name == "Mesh" ) {
						Debug.instance.AddLog( "loading mesh..." );
						// The same loader serves Mesh and Skeleton, with only the skeleton flag
						// differing.
						LoadMesh( nodes, false );
					}
					else if( nodes.Name == "Skeleton" ) {
						Debug.instance.AddLog( "loading skeleton..." );
						LoadMesh( nodes, true );
					}
					else if( nodes.Name == "Scenario" ) {
						Debug.instance.AddLog( "loading scenario..." );
						LoadScenario( nodes );
					}
					else if( nodes.Name == "WorldType" ) {
						Debug.instance.AddLog( "loading world type..." );
						LoadWorldType( nodes );
					}
					else if( nodes.Name == "Player" ) {
						Debug.instance.AddLog( "loading player..." );
						LoadPlayer( nodes );
					}
					else if( nodes.Name == "HitLocation" ) {
						Debug.instance.AddLog( "loading hit location..." );
						LoadHitLocations( nodes );
					}
					else if( nodes.Name == "Files" ) {
						Debug.instance.AddLog( "loading files..." );
						LoadFiles( nodes );
					}
					else if( nodes.Name == "Options" ) {
						Debug.instance.AddLog( "loading options..." );
						LoadOptions( nodes );
					}
					else if( nodes.Name == "AI" ) {
						Debug.instance.AddLog( "loading ai..." );
						LoadAI( nodes );
					}
					else if( nodes.Name == "Screen" ) {
						Debug.instance.AddLog( "loading screen..." );
						LoadScreen( nodes );
					}
					else if( nodes.Name == "HeatAttackModifiers" ) {
						Debug.instance.AddLog( "loading HeatAttackModifiers..." );
                        // The four heat groups share one loader, and the enum value decides which
                        // Rules list they fill.
                        LoadHeatModifiers(nodes, EHeatModType.eAttack);
                    }
                    else if (nodes.Name == "HeatMoveModifiers")
                    {
                        Debug.instance.AddLog("loading HeatMoveModifiers...");
                        LoadHeatModifiers(nodes, EHeatModType.eMove);
                    }
                    else if (nodes.Name == "HeatShutdownModifiers")
                    {
                        Debug.instance.AddLog("loading HeatShutdownModifiers...");
                        LoadHeatModifiers(nodes, EHeatModType.eShutdown);
                    }
                    else if (nodes.Name == "HeatAmmoExplodeModifiers")
                    {
                        Debug.instance.AddLog("loading HeatAmmoExplodeModifiers...");
                        LoadHeatModifiers(nodes, EHeatModType.eAmmoExplode);
                    }
                    else if (nodes.Name == "PilotingSkillModifiers")
                    {
                        Debug.instance.AddLog("loading PilotingSkillModifiers...");
                        LoadPilotingSkillModifiers(nodes);
                    }
                    else if (nodes.Name == "D6Percentages")
                    {
                        Debug.instance.AddLog("loading D6Percentages...");
                        LoadD6Percentages(nodes);
                    }
                    else if (nodes.Name == "MultiMissileHits")
                    {
                        Debug.instance.AddLog("loading MultiMissileHits...");
                        LoadMultiMissileHits(nodes);
                    }
                    else if (nodes.Name == "RandomPilotingSkills")
                    {
                        Debug.instance.AddLog("loading RandomPilotingSkills...");
                        LoadRandomPilotingSkills(nodes);
                    }
                    else if (nodes.Name == "RandomGunnerySkills")
                    {
                        Debug.instance.AddLog("loading RandomGunnerySkills...");
                        LoadRandomGunnerySkills(nodes);
                    }
                    else if (nodes.Name == "Names")
                    {
                        Debug.instance.AddLog("loading names...");
                        LoadNames(nodes);
                    }
                    else if (nodes.Name == "Clans")
                    {
                        Debug.instance.AddLog("loading clans...");
                        LoadClans(nodes);
                    }
                    else if (nodes.Name == "DotExplosionTemplate")
                    {
                        Debug.instance.AddLog("loading DotExplosionTemplate...");
                        LoadDotExplosionTemplate(nodes);
                    }
                    else if (nodes.Name == "DotSystem")
                    {
                        Debug.instance.AddLog("loading DotSystem...");
                        LoadDotSystemTemplate(nodes);
                    }
                    else if (nodes.Name == "Music")
                    {
                        Debug.instance.AddLog("loading music...");
                        LoadMusic(nodes);
                    }
                    else if (nodes.Name == "Textures")
                    {
                        Debug.instance.AddLog("loading textures...");
                        LoadTextures(nodes);
                    }
                    else if (nodes.Name == "MapElement")
                    {
                        Debug.instance.AddLog("loading MapElement...");
                        LoadMapElement(nodes);
                    }
                    else if (nodes.Name == "MapElementMappings")
                    {
                        Debug.instance.AddLog("loading MapElementMappings...");
                        LoadMapElementMappings(nodes);
                    }
				}
				// Returning true only means the root matched; it says nothing about how many
				// children were recognised.
				return true;
			}
			return false;
		}
	}
}
