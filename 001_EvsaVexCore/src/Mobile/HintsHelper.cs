/*
 * Extension methods that turn the SimpleText narratives of an ActionResult into hint text and keep
 * one counter per hint in the game variables, keyed "__hint_" plus the narrative Id.
 * MarkHintsAsSeen sets a counter to 11 and CountUpHints increments counters.
 * GetHintsForNotification keeps texts whose counter is below 11 or above 25, so a marked hint
 * stays out until it has been counted past 25. A separate method computes three UTC notification
 * delays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EvsaVex.Core.Model;
using EvsaVex.Core.Model.Narratives;

namespace EvsaVex.Core.Mobile
{
    public static class HintsHelper
    {
        public static string GetHintsText(this ActionResult res, string none)
        {
            // Narratives that are not a SimpleText are left out.
            string text = String.Join("\n\n", res.Narratives.OfType<SimpleText>().Select(n => n.ProcessedText ?? ""));
            // The fallback is used only when the joined string is empty, that is, with no
            // SimpleText or a single one with null or empty text; two empty texts still yield the
            // separator.
            if (String.IsNullOrEmpty(text))
                return none;
            else
                return text;
        }

        public static void MarkHintsAsSeen(this ActionResult res, Game game)
        {
            foreach (var st in res.Narratives.OfType<SimpleText>())
                game.Variables.Set("__hint_" + st.Id, 11);
        }

        public static bool CountUpHints(this ActionResult res, Game game)
        {
            foreach (var st in res.Narratives.OfType<SimpleText>().ToList())
            {
                string key = "__hint_" + st.Id;
                int val = game.Variables.GetAsInt(key);
                val++;
                game.Variables.Set(key, val);

                // Returns as soon as one counter reaches exactly 10, so later hints are not
                // incremented in that call.
                if (val == 10)
                    return true;
            }
            return false;
        }

        public static string[] GetHintsForNotification(this ActionResult res, Game game)
        {
            List<SimpleText> hint_texts = res.Narratives.OfType<SimpleText>().ToList();
            List<string> notificationTexts = new List<string>();

            foreach (var st in hint_texts)
            {
                string key = "__hint_" + st.Id;
                int val = game.Variables.GetAsInt(key);

                if (val < 11 || val > 25)
                    notificationTexts.Add(st.ProcessedText);
            }

            return notificationTexts.ToArray();
        }

        public static Tuple<double, double, double> GetNotificationSlotSeconds()
        {
            DateTime now = DateTime.UtcNow;

            DateTime slot_1 = now.AddHours(24);

            DateTime slot_2;
            {
                // Example for now at 09:30 UTC: slot 2 is three days later at 14:30, giving
                // 3*86400 + 5*3600 = 277200 seconds; seconds below the minute are kept.
                DateTime temp = now.AddDays(3);
                temp = temp.AddHours(-now.Hour);
                slot_2 = temp.AddHours(14);
            }

            DateTime slot_3;
            {
                // For the same 09:30 start, slot 3 is five days later at 07:45, giving 432000 -
                // 6300 = 425700 seconds.
                DateTime temp = now.AddDays(5);
                temp = temp.AddHours(-now.Hour);
                temp = temp.AddHours(7);
                temp = temp.AddMinutes(-now.Minute);
                slot_3 = temp.AddMinutes(45);
            }

            return new Tuple<double, double, double>(
                (slot_1 - now).TotalSeconds,
                (slot_2 - now).TotalSeconds,
                (slot_3 - now).TotalSeconds
            );
        }
    }
}
