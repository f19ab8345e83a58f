/*
 * Declares the mod's options for the MCM settings screen through attributes. The behavior reads
 * them from the shared Instance on every rumor-gathering call, so the options that need no restart
 * apply on the next settlement entered. The Id is checked once at game start.
 */
using System.Linq;
using MBOptionScreen.Settings;
using MBOptionScreen.Attributes;
using MBOptionScreen.Attributes.v2;


namespace LatestTradeRumors
{
	public class LatestTradeRumorsSettings : AttributeSettings<LatestTradeRumorsSettings>
	{
		public override string ModName => "Latest Trade Rumors";
		/// <summary>
		/// Taken from the name of the mod's own assembly rather than from fixed text.
		/// </summary>
		public override string ModuleFolderName => GetType().Assembly.GetName().Name;
		/// <summary>
		/// OnGameStart adds the behavior only while this equals "Latest Trade Rumors", so a
		/// different value turns the whole mod off.
		/// </summary>
		public override string Id { get; set; } = "Latest Trade Rumors";


		//Activate or Deactivate the mod settings in the MCM Menu under Latest Trade Rumors
		[SettingPropertyGroup("Activate Latest Trade Rumors", Order = -1, IsMainToggle = true)]
		[SettingPropertyBool("Activate Latest Trade Rumors For Town Markets", Order = -1, RequireRestart = true, HintText = "ON =  Mod active. Gathers trade rumors about town markets. OFF = Mod not active")]
		public bool LatestTradeRumorsActive { get; set; } = true;

		//The mod settings for the mod content in the settings menu
		[SettingPropertyGroup("Activate Latest Trade Rumors")]
		[SettingPropertyInteger("Maximum Number Of Trade Rumors Gathered Each Time", 1, 6, "0", Order = 1, RequireRestart = false, HintText = "The maximum number of trade rumors gathered when entering a settlement.")]
		public int MaximumNumberOfRumors { get; set; } = 3;

		/// <summary>
		/// When true, villages within the search radius also become price candidates, alongside
		/// towns. Their prices are queried with the main party as the trading party.
		/// </summary>
		[SettingPropertyGroup("Activate Latest Trade Rumors")]
		[SettingPropertyBool("Gather Rumors About Village Markets Also", Order = 3, RequireRestart = false, HintText = "ON = Gather trade rumors about village markets also. OFF = Do not gather trade rumors about village markets.")]
		public bool GetRumorsFromVillages { get; set; } = false;



		//Settings for getting rumors based on distance
		[SettingPropertyGroup("Activate Latest Trade Rumors/Trade Rumors Limited By Distance", Order = -1, IsMainToggle = true)]
		[SettingPropertyBool("Trade Rumors Limited By Distance", Order = -1, RequireRestart = false, HintText = "ON = Gathering of trade rumors is limited by distance. OFF = Trade rumors are gathered from all over Calradia")]
		public bool GetOnlyLocalRumors { get; set; } = true;

		/// <summary>
		/// This is the base radius measured with the campaign's map distance model; the trade skill
		/// bonus is added on top. It is used only when rumors are limited by distance.
		/// </summary>
		[SettingPropertyGroup("Activate Latest Trade Rumors/Trade Rumors Limited By Distance")]
		[SettingPropertyInteger("Base Search Distance For Gathering Trade Rumors", 100, 400, "0", Order = 1, RequireRestart = false, HintText = "The maximum distance to settlements from where you can gather trade rumors.")]
		public int MaximumSearchRadius { get; set; } = 200;

		/// <summary>
		/// The radius bonus is (int)((trade skill + 1) / (this value + 1)). For example, skill 59
		/// with the default 1.0 gives 60 / 2 = 30, so the default base of 200 becomes 230. A larger
		/// value here means a smaller bonus.
		/// </summary>
		[SettingPropertyGroup("Activate Latest Trade Rumors/Trade Rumors Limited By Distance")]
		[SettingPropertyFloatingInteger("Points Required In Trade Skill Per Additional Distance", 0.5f, 2.0f, "0.0", Order = 2, RequireRestart = false, HintText = "Points required in Trade Skill for every additional point of distance.")]
		public float SearchRadiusBonus { get; set; } = 1.0f;
	}
}
