using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.VisualBasic.CompilerServices;

namespace telleNor
{
    /// <summary>
    /// Scores pairs of records on date, vendor and total, weighted 0.40, 0.15 and 0.45, so a full
    /// match on all three scores 1.
    /// </summary>
    public static class MatchScoring
    {
        private static readonly decimal SCORE_WEIGHT_DATE = 0.40m;
        private static readonly decimal SCORE_WEIGHT_VENDOR = 0.15m;
        private static readonly decimal SCORE_WEIGHT_TOTAL = 0.45m;

        /// <summary>
        /// Adds the PossibleMatches column if it is missing and resets every row to false. A null
        /// table is ignored. AcceptChanges leaves the rows unmodified, so the reset is not reported
        /// as a pending edit.
        /// </summary>
        public static void ClearPossibleMatches(DataTable Data)
        {
            if ((Data != null))
            {
                if (!Data.Columns.Contains("PossibleMatches"))
                {
                    Data.Columns.Add("PossibleMatches", typeof(bool));
                }
                foreach (DataRow r in Data.Rows)
                {
                    r["PossibleMatches"] = false;
                }
                Data.AcceptChanges();
            }
        }

        /// <summary>
        /// Expects the tables Selection, Items and ExchangeRates. Each selection row is flagged
        /// true when at least one item reaches MinimumMatch.
        /// </summary>
        public static void FlagPossibleMatches(DataSet PossibleMatches, decimal MinimumMatch)
        {
            foreach (DataRow rSelect in PossibleMatches.Tables["Selection"].Rows)
            {
                rSelect["PossibleMatches"] = PossibleMatchExists(rSelect, PossibleMatches.Tables["Items"], MinimumMatch, PossibleMatches.Tables["ExchangeRates"]);
            }
            PossibleMatches.AcceptChanges();
        }

        /// <summary>
        /// Stores a full weighted score and guessed currency on every item, compared against the
        /// one selected row. Unlike FlagPossibleMatches, this does not stop early.
        /// </summary>
        public static void UpdateMatchScores(DataRow Selection, DataSet PossibleMatches)
        {
            foreach (DataRow rExpenseTransaction in PossibleMatches.Tables["Items"].Rows)
            {
                // The current guess is passed in as the starting value. GetTotalScore only
                // overwrites it when the item has no currency code, so otherwise the stored value
                // is written back unchanged.
                object GuessedCurrencyCode = rExpenseTransaction["GuessedCurrencyCode"];
                decimal ScoreDate = 0;
                decimal ScoreVendor = 0;
                decimal ScoreTotal = 0;
                decimal MatchScore = GetMatchScore(
                    Selection["DateIncurred"],
                    Selection["Vendor"],
                    Selection["Total"],
                    Selection["CurrencyCode"],
                    rExpenseTransaction["DateIncurred"],
                    rExpenseTransaction["Vendor"],
                    rExpenseTransaction["Total"],
                    rExpenseTransaction["CurrencyCode"],
                    PossibleMatches.Tables["ExchangeRates"],
                    ref GuessedCurrencyCode,
                    ref ScoreDate,
                    ref ScoreVendor,
                    ref ScoreTotal);
                rExpenseTransaction["GuessedCurrencyCode"] = GuessedCurrencyCode;
                rExpenseTransaction["MatchScore"] = MatchScore;
            }
            PossibleMatches.AcceptChanges();
        }

        /// <summary>
        /// Vendor names are stripped of diacritics before comparing, so "Café" and "Cafe" compare
        /// as equal strings.
        /// </summary>
        private static bool PossibleMatchExists(DataRow rMatchTo, DataTable dtPossibleMatches, decimal MinimumMatch, DataTable dtExchangeRates)
        {
            object DateIncurred = rMatchTo["DateIncurred"];
            object Vendor = RemoveDiacritics(rMatchTo["Vendor"]);
            object Total = rMatchTo["Total"];
            object CurrencyCode = rMatchTo["CurrencyCode"];

            foreach (DataRow rMatchToPossible in dtPossibleMatches.Rows)
            {
                // if we're matching to an expense and this is also an expense then skip
                if ((rMatchTo.IsNull("ExpenseID") && !rMatchToPossible.IsNull("ExpenseID"))
                    || (rMatchTo.IsNull("TransactionID") && !rMatchToPossible.IsNull("TransactionID"))
                    || (rMatchTo.IsNull("FileID") && !rMatchToPossible.IsNull("FileID"))
                    || (rMatchTo.IsNull("TravelID") && !rMatchToPossible.IsNull("TravelID")))
                {
                    // A row is only compared when it carries an ID that the record being matched
                    // lacks, which keeps records of the same kind from matching each other. The
                    // first hit returns true.
                    if (Match(
                            DateIncurred,
                            Vendor,
                            Total,
                            CurrencyCode,
                            rMatchToPossible["DateIncurred"],
                            RemoveDiacritics(rMatchToPossible["Vendor"]),
                            rMatchToPossible["Total"],
                            rMatchToPossible["CurrencyCode"],
                            MinimumMatch,
                            dtExchangeRates
                            ))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Early-exit form of GetMatchScore. Date and total are added first, because together they
        /// can reach 0.85. Vendor is scored only when it could still lift the score to
        /// MinimumMatch. For example, with a minimum of 0.8, a score of 0.6 skips the vendor step,
        /// since 0.6 + 0.15 &lt; 0.8.
        /// </summary>
        private static bool Match(object DateIncurred1, object Vendor1, object Total1, object CurrencyCode1, object DateIncurred2, object Vendor2, object Total2, object CurrencyCode2, decimal MinimumMatch, DataTable ExchangeRates)
        {
            decimal matchScore = 0;

            // if both have dates then calculate the score
            if (!DBNull.Value.Equals(DateIncurred1) && !DBNull.Value.Equals(DateIncurred2))
                matchScore = matchScore + 0.4m * GetDateIncurredScore(Conversions.ToDate(DateIncurred1), Conversions.ToDate(DateIncurred2));

            // totals must not be null since when null there will always be a lack of match
            if (!DBNull.Value.Equals(Total1) && !DBNull.Value.Equals(Total2))
            {
                // The guessed currency is discarded here; only the score matters for flagging.
                object GuessedCurrencyCode = "";
                matchScore = matchScore + 0.45m * GetTotalScore(DateIncurred1, Conversions.ToDecimal(Total1), CurrencyCode1, DateIncurred2, Conversions.ToDecimal(Total2), CurrencyCode2, ExchangeRates, ref GuessedCurrencyCode);
                // Returns before the more costly vendor comparison when date and total already
                // reach the minimum.
                if (matchScore >= MinimumMatch)
                    return true;
            }

            // attempt to match on vendor before accepting or rejecting
            if (matchScore >= (MinimumMatch - 0.15m) && !DBNull.Value.Equals(Vendor1) && !DBNull.Value.Equals(Vendor2))
            {
                matchScore = matchScore + 0.15m * GetVendorScore(Conversions.ToString(Vendor1), Conversions.ToString(Vendor2));
                if (matchScore >= MinimumMatch)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Any part whose inputs are DBNull contributes 0, not an error. The score ranges from 0 to
        /// 1.
        /// </summary>
        public static decimal GetMatchScore(object DateIncurred1, object Vendor1, object Total1, object CurrencyCode1, object DateIncurred2, object Vendor2, object Total2, object CurrencyCode2, DataTable ExchangeRates, ref object GuessedCurrencyCode, [Optional] ref decimal ScoreDate, [Optional] ref decimal ScoreVendor, [Optional] ref decimal ScoreTotal)
        {
            // both dates not null (a non-match means a zero)
            if (!DBNull.Value.Equals(DateIncurred1) && !DBNull.Value.Equals(DateIncurred2))
                ScoreDate = GetDateIncurredScore(Conversions.ToDate(DateIncurred1), Conversions.ToDate(DateIncurred2));

            // both vendors not null (a non-match means a zero)
            if (!DBNull.Value.Equals(Vendor1) && !DBNull.Value.Equals(Vendor2))
                ScoreVendor = GetVendorScore(Conversions.ToString(Vendor1), Conversions.ToString(Vendor2));

            // totals must not be null since when null there will always be a lack of match
            if (!DBNull.Value.Equals(Total1) && !DBNull.Value.Equals(Total2))
                ScoreTotal = GetTotalScore(DateIncurred1, Conversions.ToDecimal(Total1), CurrencyCode1, DateIncurred2, Conversions.ToDecimal(Total2), CurrencyCode2, ExchangeRates, ref GuessedCurrencyCode);

            // Converts a null guess to DBNull so it can be written into a DataRow column.
            if (GuessedCurrencyCode == null)
                GuessedCurrencyCode = DBNull.Value;

            // return weighted average of all matches
            return ScoreDate * SCORE_WEIGHT_DATE + ScoreVendor * SCORE_WEIGHT_VENDOR + ScoreTotal * SCORE_WEIGHT_TOTAL;
        }

        /// <summary>
        /// Score falls steeply with the gap and is 0 from 7 days on. For example, a 1-day gap gives
        /// (6/7)^4.5 ≈ 0.50, and a 3-day gap gives ≈ 0.08.
        /// </summary>
        private static decimal GetDateIncurredScore(DateTime DateIncurred1, DateTime DateIncurred2)
        {
            decimal DateIncurredDiffAbsoluteDays = (decimal)Math.Abs((DateIncurred1 - DateIncurred2).TotalDays);

            // Time of day counts: a 12-hour gap is 0.5 days.
            if (DateIncurredDiffAbsoluteDays < 7)
                return (decimal)(Math.Pow(Convert.ToDouble((7 - DateIncurredDiffAbsoluteDays) / 7), 4.5));
            else
                return 0;
        }

        /// <summary>
        /// Returns a value from 0 to 1. The base score is the edit-distance similarity; a shared
        /// prefix of at least 5 letters can then raise it toward 1.
        /// </summary>
        private static decimal GetVendorScore(string Vendor1, string Vendor2)
        {
            decimal matchScore = 0;

            // convert both inputs to lowercase
            Vendor1 = Vendor1.ToLower();
            Vendor2 = Vendor2.ToLower();

            // if a perfect match simply return
            if (Vendor1 == Vendor2)
                return 1;

            // An int.MaxValue limit is clamped to the string length inside DamLev, so it never
            // returns -1 here.
            int matchDistance = DamLev(Vendor1, Vendor2, int.MaxValue);
            int matchMaxDistance = Math.Max(Vendor1.Length, Vendor2.Length);
            // Both strings are non-empty here, because an empty string would have matched exactly
            // or left the divisor non-zero. For example, "acme" against "acne" has distance 1 and
            // max length 4, giving 0.75.
            matchScore = (decimal)((double)(matchMaxDistance - matchDistance) / matchMaxDistance);

            // if these are long enough at this point do a secondary comparison of just alpha characters to filter common formatting
            if (Vendor1.Length >= 5 && Vendor2.Length >= 5)
            {
                Vendor1 = Regex.Replace(Vendor1, @"[^a-z]", "", RegexOptions.None);
                Vendor2 = Regex.Replace(Vendor2, @"[^a-z]", "", RegexOptions.None);

                // sort them both into this ascending just in case the ordering doesnt match up below!
                if (Vendor1.Length > Vendor2.Length)
                {
                    string Vendor = Vendor1;
                    Vendor1 = Vendor2;
                    Vendor2 = Vendor;
                }

                // attempt to match on the first character set of a long name
                for (int i = Vendor1.Length; i >= 5; i--)
                {
                    if (Vendor2.StartsWith(Vendor1.Substring(0, i)))
                    {
                        matchScore = (decimal)((double)matchScore + (double)(1m - matchScore) * ((double)i / Vendor1.Length));
                        break;
                    }
                }
            }

            return matchScore;
        }

        /// <summary>
        /// Totals of opposite sign, or either equal to 0, never match. The score is 1 for equal
        /// amounts and falls as (1 - relative difference)^50. It is 0 once the difference reaches
        /// 20%; for example, a 2% difference gives ≈ 0.36.
        /// </summary>
        private static decimal GetTotalScore(object DateIncurred1, decimal Total1, object CurrencyCode1, object DateIncurred2, decimal Total2, object CurrencyCode2, DataTable ExchangeRates, ref object GuessedCurrencyCodeResult)
        {
            if (Total1 != 0 && Total2 != 0 && Math.Sign(Total1) == Math.Sign(Total2))
            {
                decimal ExchangeRate = default;
                Total1 = Math.Abs(Total1);
                Total2 = Math.Abs(Total2);

                // simple same currency calculation otherwise fall back to exchangerates
                if (CurrencyCode1 == DBNull.Value || (CurrencyCode2 != DBNull.Value && Conversions.ToString(CurrencyCode2) == Conversions.ToString(CurrencyCode1)))
                {
                    decimal MaxTotal = Math.Max(Total1, Total2);
                    decimal MinTotal = Math.Min(Total1, Total2);
                    decimal Offset = MaxTotal - MinTotal;

                    // what percent off are they?
                    if (Convert.ToDouble(Offset / MaxTotal) < 0.2d)
                        return (decimal)(Math.Pow(Convert.ToDouble(1 - (Offset / MaxTotal)), 50.0d));
                    else
                        return 0;
                }
                else
                {
                    string GuessedCurrencyCode = null;

                    // total incurred in the same currencies so will always match
                    if (Total2 == Total1)
                    {
                        // regardless if the second object has a currency we must find the nearest currency to this current match
                        if (CurrencyCode2 == DBNull.Value)
                        {
                            GuessedCurrencyCode = Conversions.ToString(CurrencyCode1);
                            ExchangeRate = 1;
                        }
                        else
                            return 0;
                    }
                    // attempt to find a currency or destination currency in the data we have
                    else
                    {
                        DataRow[] ExchangeRows;
                        if (CurrencyCode2 == DBNull.Value)
                            ExchangeRows = ExchangeRates.Select("FromCurrencyCode='" + Conversions.ToString(CurrencyCode1).Replace("'", "''") + "'");
                        else
                            ExchangeRows = ExchangeRates.Select("FromCurrencyCode='" + Conversions.ToString(CurrencyCode1).Replace("'", "''") + "' AND ToCurrencyCode='" + Conversions.ToString(CurrencyCode2).Replace("'", "''") + "'");

                        // perfect match, simply use the data we have
                        if (ExchangeRows.Length == 1 && CurrencyCode2 != DBNull.Value)
                        {
                            ExchangeRate = Conversions.ToDecimal(ExchangeRows[0]["ExchangeRate"]);
                            int DecimalPrecision = Conversions.ToInteger(ExchangeRows[0]["DecimalPrecision"]);
                        }
                        // no match found, time to try and find another match that has close exchange rates, and assume the base currency is matched to this entry
                        else
                        {
                            // The implied rate is Total2 / Total1. Only rows whose rate lies
                            // within 0.2 of it are accepted, and the closest one wins. For
                            // example, 100 against 110 implies 1.10, so a row with rate 1.08 is
                            // chosen.
                            decimal ExchangeRateTest = Total2 / Total1;
                            decimal ExchangeRateTestOffset;
                            decimal MinimumExchangeRateTestOffset = (decimal).2;
                            foreach (DataRow rExchangeRow in ExchangeRows)
                            {
                                ExchangeRateTestOffset = Math.Abs(ExchangeRateTest - Conversions.ToDecimal(rExchangeRow["ExchangeRate"]));
                                if (ExchangeRateTestOffset < MinimumExchangeRateTestOffset)
                                {
                                    MinimumExchangeRateTestOffset = ExchangeRateTestOffset;
                                    GuessedCurrencyCode = Conversions.ToString(rExchangeRow["ToCurrencyCode"]);
                                    ExchangeRate = Conversions.ToDecimal(rExchangeRow["ExchangeRate"]);
                                    int DecimalPrecision = Conversions.ToInteger(rExchangeRow["DecimalPrecision"]);
                                }
                            }
                        }
                    }

                    // With no currency on the second record and no rate close enough, the pair
                    // cannot be converted and scores 0.
                    if (CurrencyCode2 == DBNull.Value && GuessedCurrencyCode == null)
                        return 0;
                    else
                    {
                        // second object doesnt have a currency code, so we have tried to guess a currency code that will match by a best match on exchange rates
                        if (CurrencyCode2 == DBNull.Value)
                            GuessedCurrencyCodeResult = GuessedCurrencyCode;

                        // apply exchange rate
                        if (ExchangeRate != 0)
                            Total2 = Total2 / ExchangeRate;

                        decimal MaxTotal = Math.Max(Total1, Total2);
                        decimal MinTotal = Math.Min(Total1, Total2);
                        decimal Offset = MaxTotal - MinTotal;

                        if (MaxTotal != 0 && Convert.ToDouble(Offset / MaxTotal) < 0.2d)
                            return (decimal)(Math.Pow(Convert.ToDouble(1 - (Offset / MaxTotal)), 50.0d));
                        else
                            return 0;
                    }
                }
            }
            return 0;
        }

        private static DataTable GetTableFromArray(DataRow[] rr)
        {
            DataTable dt = rr[0].Table.Clone();
            foreach (DataRow r in rr)
            {
                dt.ImportRow(r);
            }
            return dt;
        }

        /// <summary>
        /// Damerau-Levenshtein distance with adjacent transpositions. A common prefix and suffix
        /// are removed first. Returns -1 when the distance exceeds MaxDistance.
        /// </summary>
        private static int DamLev(string Word1, string Word2, int MaxDistance = int.MaxValue)
        {
            if (string.IsNullOrEmpty(Word1))
                return (Word2 ?? "").Length;

            if (string.IsNullOrEmpty(Word2))
                return Word1.Length;

            // make left string is always shorter, so that we can optimize memory usage
            if (Word1.Length > Word2.Length)
            {
                string swap = Word1;
                Word1 = Word2;
                Word2 = swap;
            }

            int m = Word1.Length;
            int n = Word2.Length;

            // compare strings from end, ignoring all recurrent characters at the end of the strings
            while (m > 0 && Word1[m - 1] == Word2[n - 1])
            {
                m--;
                n--;
            }

            // same for the prefix
            int i;
            for (i = 0; i < m && Word1[i] == Word2[i]; i++) ;
            m -= i;
            n -= i;

            // we're done if it's a straight match (affix length = length of the string)
            if (m == 0)
                return n;

            // Word1 keeps its full length and is indexed with the offset i below, while Word2 is
            // cut to just its differing middle.
            Word2 = Word2.Substring(i, n);

            int lengthDiff = n - m;

            // A negative limit, or one larger than n, means no limit, because the distance can
            // never exceed n.
            if (MaxDistance < 0 || MaxDistance > n)
            {
                MaxDistance = n;
            }
            else if (lengthDiff > MaxDistance)
            {
                // check if distance is greater as the longer word and return -1
                return -1;
            }

            int[] lastRow = new int[n];
            int[] thisRow = new int[n];

            int j = 0;
            for (; j <= (MaxDistance - 1); j++)
            {
                lastRow[j] = j + 1;
            }

            // fill the first lines with max-distance plus 1 since those are not reached in the loop
            for (; j < n; j++)
            {
                lastRow[j] = MaxDistance + 1;
            }

            // Along with jStart and jEnd, this limits each row to a diagonal band of width
            // MaxDistance. Cells outside the band are never computed.
            int offset = MaxDistance - (n - m);

            // can 'half' of the matrix be skipped? Since side 1 is
            // shorter than side 2, the half matrix will be empty at this point
            bool haveMax = MaxDistance < n;

            int jStart = 0;
            int jEnd = MaxDistance;

            char Word1c = Word1[0];
            int l = 0;
            for (int iStart = 0; iStart < m; iStart++)
            {
                var leftCh = Word1c;
                Word1c = Word1[i + iStart];

                char right1 = Word2[0];
                l = iStart + 1; // distance, when nothing is matched

                int transposition;
                int previousTransposition = 0;
                int current = iStart;

                jStart += (iStart > offset) ? 1 : 0;
                jEnd += (jEnd < n ? 1 : 0);

                for (j = jStart; j < jEnd; j++)
                {
                    int left = l;
                    transposition = previousTransposition;
                    previousTransposition = thisRow[j];
                    l = current;
                    thisRow[j] = current;
                    current = lastRow[j];
                    char right0 = right1;
                    right1 = Word2[j];
                    if (Word1c != right1)
                    {
                        // calculate lowest match
                        if (current < l)
                            l = current;

                        if (left < l)
                            l = left;

                        l += 1;

                        if (iStart != 0 && j != 0 && Word1c == right0 && leftCh == right1)
                        {
                            // transposition distance is less than the current distance value?
                            transposition += 1;
                            if (transposition < l)
                            {
                                // new current lowest is the transposition distance
                                l = transposition;
                            }
                        }
                    }

                    lastRow[j] = l;
                }

                // Once the diagonal cell exceeds the limit, no later row can bring it back down,
                // so the search stops early.
                if (haveMax && lastRow[iStart + lengthDiff] > MaxDistance)
                    // distance of the diagonal exceeds the max distance
                    return -1;
            }

            return l <= MaxDistance ? l : -1;
        }

        /// <summary>
        /// DBNull is passed through unchanged. Otherwise the text is decomposed and combining marks
        /// are dropped: "é" becomes "e" plus a mark, and the mark is removed.
        /// </summary>
        private static Object RemoveDiacritics(Object Text)
        {
            if (DBNull.Value.Equals(Text))
                return Text;
            else
            {
                StringBuilder sbReturn = new StringBuilder();
                string arrayText = Conversions.ToString(Text).Normalize(NormalizationForm.FormD);
                for (int i = 0; i < arrayText.Length; i++)
                {
                    char letter = arrayText[i];
                    if (System.Globalization.CharUnicodeInfo.GetUnicodeCategory(letter) != System.Globalization.UnicodeCategory.NonSpacingMark)
                        sbReturn.Append(letter);
                }
                return sbReturn.ToString().Normalize(NormalizationForm.FormC);
            }
        }
    }
}
