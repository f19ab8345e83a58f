/*
 * Extension helpers that read and write a named field by reflection, by default non-public
 * instance fields. They also drop every rumor tied to one settlement from a rumor list.
 */
using System.Collections.Generic;
using System.Reflection;
using TaleWorlds.CampaignSystem;


namespace LatestTradeRumors
{
    internal static class TradeRumorUtils
    {
        public static T Get<T>(this object instance, string fieldName, BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic)
        {
            // If no field matches the name and flags, GetField returns null and this call throws.
            // The cast throws if the stored value is not a T.
            return (T)instance.GetType().GetField(fieldName, flags).GetValue(instance);
        }
        public static void Set(this object instance, string fieldName, object value, BindingFlags flags = BindingFlags.Instance | BindingFlags.NonPublic)
        {
            instance.GetType().GetField(fieldName, flags).SetValue(instance, value);
        }
        public static void RemoveSettlementRumors(this List<TradeRumor> tradeRumors, Settlement settlement)
        {
            // Walks backward so that RemoveAt does not shift the entries still to be checked.
            for (int i = tradeRumors.Count - 1; i >= 0; i--)
            {
                if (tradeRumors[i].Settlement == settlement) tradeRumors.RemoveAt(i);
            }
        }
    }
}
