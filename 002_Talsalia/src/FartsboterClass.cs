/*
 * Holds speed-fine bands from the server and turns a speed limit and a speed into a localized
 * penalty message. lastnedFartsboter starts the request, and when the reply arrives
 * retBotesatserData fills the shared fartsboter list and sets Globals.fartsboterDataDownloaded.
 * SjekkBotesats then scans that list, so before the reply every lookup yields the UNKNOWN_FINE
 * text.
 */
using System;
using System.Net;
using System.Collections.Generic;

namespace Talsalia
{
    public class FartsboterData
    {
        public int hastighet_fom { get; set; }

        /// <summary>
        /// Together with hastighet_fom, this forms an inclusive band of offsets above fartsgrense:
        /// with limit 80, fom 11 and tom 15 match speeds 91 to 95.
        /// </summary>
        public int hastighet_tom { get; set; }
        public int botesats { get; set; }
        public int land { get; set; }
        public int fartsgrense { get; set; }
        public int prikker { get; set; }
        public string valuta { get; set; }

    }

    public class Fartsboter
    {
        public List<FartsboterData> fartsboter = new List<FartsboterData>();
        public void lastnedFartsboter()
        {
            ServerKommunikasjon sk = new ServerKommunikasjon();

            sk.HentBotesatserData(retBotesatserData);
        }


        /// <summary>
        /// Records split on '#' and fields on '|', seven per record in the order below. Any of
        /// these throws into the catch, which clears the flag while earlier rows stay: an empty or
        /// short record, a field Convert.ToInt16 rejects (non-numeric or above 32767), or e.Result
        /// on a failed download. Rows are appended, so a second download duplicates them.
        /// </summary>
        private void retBotesatserData(object sender, DownloadStringCompletedEventArgs e)
        {
            try
            {
                string decrypt = Krypto.AES_decrypt(e.Result);
                foreach (var item in decrypt.Split('#'))
                {

                    var botesats_data = item.Split('|');
                    FartsboterData z = new FartsboterData();

                    z.hastighet_fom = Convert.ToInt16(botesats_data[0]);
                    z.hastighet_tom = Convert.ToInt16(botesats_data[1]);
                    z.botesats = Convert.ToInt16(botesats_data[2]);
                    z.land = Convert.ToInt16(botesats_data[3]);
                    z.fartsgrense = Convert.ToInt16(botesats_data[4]);
                    z.prikker = Convert.ToInt16(botesats_data[5]);
                    z.valuta = botesats_data[6];
                    fartsboter.Add(z);

                }
                
                PKDebugger.ConsoleOutput("(***) Fartsbøter dataw: " + decrypt);
                Globals.fartsboterDataDownloaded = true;
            }catch(Exception err)
            {
                Globals.fartsboterDataDownloaded = false;
                PKDebugger.ConsoleOutput("(EEE) Kunne ikke laste ned fartsbøter "+err.Message);
               
            }

        }

        /// <summary>
        /// The first row in list order with a matching limit and band wins. With 3500 and 2 points
        /// the result is YOU_RISK 3500 AND 2 PENALTY_POINTS IN_FINES, each key replaced by its
        /// text; with zero points the AND part is dropped.
        /// </summary>
        public string SjekkBotesats(int fartsgrense, int hastighet)
        {
          
            foreach (var item in fartsboter)
            {
               


                if (fartsgrense == item.fartsgrense)
                {

                    if (hastighet >= item.hastighet_fom + fartsgrense && hastighet <= item.hastighet_tom+fartsgrense)
                    {
                        if(item.botesats==0 && item.prikker == 0)
                        {
                              
                            return i18n.Tekst("LICENSE_SUSPENSION");
                        }
                        else
                        {
                            string botesatsAndPoints = i18n.Tekst("YOU_RISK") + " " + item.botesats.ToString();
                            
                            if (item.prikker > 0)
                            {
                                botesatsAndPoints = botesatsAndPoints + " " + i18n.Tekst("AND") + " " + item.prikker + " " + i18n.Tekst("PENALTY_POINTS");
                            }
                            botesatsAndPoints = botesatsAndPoints + " " + i18n.Tekst("IN_FINES");
                            return botesatsAndPoints;
                        }
                    }

                }
            }
            return i18n.Tekst("UNKNOWN_FINE");
        }
    }
}
