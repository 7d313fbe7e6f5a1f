/*
 * Runs the premium subscription purchase. KjopAbonnement picks the route by platform: Android
 * users choose between a PayPal web page and a Google Play purchase, and any other platform goes
 * straight to the iOS purchase flow. Both store flows show a loading indicator, connect to the
 * billing plugin, buy a subscription product and hand the purchase token to ServerKommunikasjon.
 * They then disconnect and hide the indicator in finally. The server's reply is handled by
 * retSuccessBuy, which decrypts it and picks the message shown to the user.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.InAppBilling;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace Talsalia.Systemer.InAppKjop
{
    public static class IAP
    {
        /// <summary>
        /// Google Play route. The whole flow sits inside the internet check, so without network
        /// access the indicator is only shown and then hidden again by finally, with no alert.
        /// </summary>
        private static async Task PurchaseAndroidSubscription()
        {
            LasteIndikator.VisIndikator(i18n.Tekst("SETTING_UP_SUBSCRIPTION"));

            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var connected = await CrossInAppBilling.Current.ConnectAsync();

                    // A failed connection returns quietly; finally still disconnects and hides the
                    // indicator.
                    if (!connected)
                    {
                        LasteIndikator.SkjulIndikator();
                        return;
                    }


                    ////try to purchase item
                    string product = "premium_abn";
                    var purchase = await CrossInAppBilling.Current.PurchaseAsync(product, ItemType.Subscription);
                    // A null purchase ends the flow without any alert.
                    if (purchase == null)
                    {
                        LasteIndikator.SkjulIndikator();
                        return;
                    }
                    else
                    {
                        // Any state other than Purchased is turned into a GeneralError exception,
                        // so the outer catch shows the failure alert.
                        if (purchase.State == PurchaseState.Purchased)
                        {
                            //Purchased, save this information
                            string purchId = purchase.TransactionIdentifier;

                            try
                            {
                                if (DeviceInfo.Platform == DevicePlatform.Android)
                                {
                                    PKDebugger.ConsoleOutput("(***) Subscription success !");

                                    PKDebugger.ConsoleOutput("TransactionIdentifier: " + purchase.TransactionIdentifier);
                                    PKDebugger.ConsoleOutput("PurchaseToken        : " + purchase.PurchaseToken);


                                    var kv = new ServerKommunikasjon();
                                    // The server's answer is handled by retSuccessBuy, which
                                    // matches the DownloadStringCompletedEventArgs callback
                                    // signature; "BUY" is passed as the action.
                                    kv.KjopGoogleAbonnement(retSuccessBuy, purchase.PurchaseToken, "BUY");

                                    // Finalizes the purchase with the same token that was sent to
                                    // the server.
                                    await CrossInAppBilling.Current.FinalizePurchaseAsync(purchase.PurchaseToken);
                                    LasteIndikator.SkjulIndikator();
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        else
                        {
                            //purchase was made but failed.
                            LasteIndikator.SkjulIndikator();
                            throw new InAppBillingPurchaseException(PurchaseError.GeneralError);
                        }
                    }
                }
            }
            catch (InAppBillingPurchaseException ex)
            {
                //Something bad has occurred, alert user
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert("Kunne ikke kjøpe abonnement: " + ex.Message);
            }
            catch (Exception ex)
            {
                //Something bad has occurred, alert user
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert("Oi, kjøpet ble ikke gjennomført: " + ex.Message);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the billing connection is
                // closed and the indicator hidden however the flow ends.
                await CrossInAppBilling.Current.DisconnectAsync();
                LasteIndikator.SkjulIndikator();
            }
        }

        /// <summary>
        /// iOS route, with the same shape as the Android flow but its own product id, the iOS
        /// server call and no FinalizePurchaseAsync step.
        /// </summary>
        private static async Task PurchaseiOSSubscription()
        {
            LasteIndikator.VisIndikator(i18n.Tekst("SETTING_UP_SUBSCRIPTION"));

            try
            {
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    var connected = await CrossInAppBilling.Current.ConnectAsync();
                    if (!connected)
                    {
                        // Returns without hiding the indicator here; the finally block does it.
                        return;
                    }

                    //try to purchase item
                    string product = "politiet.prem_abn";
                    var purchase = await CrossInAppBilling.Current.PurchaseAsync(product, ItemType.Subscription);
                    if (purchase == null)
                    {
                        LasteIndikator.SkjulIndikator();
                    }
                    else
                    {
                        if (purchase.State == PurchaseState.Purchased)
                        {
                            //Purchased, save this information
                            string purchId = purchase.TransactionIdentifier;

                            // Failures while handing the token to the server are caught and
                            // alerted here, so they never reach the outer handlers.
                            try
                            {
                                PKDebugger.ConsoleOutput("(***) Kvittering er: " + purchase.PurchaseToken);
                                PKDebugger.ConsoleOutput("(***) Subscription success !");


                                var kv = new ServerKommunikasjon();
                                kv.KjopiOSAbonnement(retSuccessBuy, purchase.PurchaseToken, "BUY");

                                LasteIndikator.SkjulIndikator();
                            }
                            catch (Exception ex)
                            {
                                LasteIndikator.SkjulIndikator();
                                UserDialogs.Instance.Alert("Kunne ikke kjøpe: " + ex.Message);
                            }
                        }
                        else
                        {
                            //purchase was made but failed.
                            LasteIndikator.SkjulIndikator();
                            // Turns a non-Purchased state into an exception that the
                            // InAppBillingPurchaseException catch below reports.
                            throw new InAppBillingPurchaseException(PurchaseError.GeneralError);
                        }
                    }


                }
            }
            catch (InAppBillingPurchaseException ex)
            {
                //Something bad has occurred, alert user
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert("Kunne ikke kjøpe: " + ex.Message);
            }
            catch (Exception ex)
            {
                //Something bad has occurred, alert user
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert("Kunne ikke kjøpe: " + ex.Message);
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
                LasteIndikator.SkjulIndikator();
            }
        }

        /// <summary>
        /// Shows the restart notice first, then opens the external upgrade page with
        /// Globals.RetningsKode and Globals.TelNummer in the query string.
        /// </summary>
        private static void kjopViaPaypal()
        {
            UserDialogs.Instance.Alert(i18n.Tekst("PLEASE_RESTART_APP_TO_TAKE_EFFECT"));
            Device.OpenUri(new Uri("https://paygate.example/minside/oppgrader_nol.php?cc=" + Globals.RetningsKode + "&phone=" + Globals.TelNummer));
        }

        /// <summary>
        /// Wraps the Android purchase so an action-sheet item can start it; it yields 0 once the
        /// purchase flow ends.
        /// </summary>
        private static async Task<int> kjopViaGP()
        {
            await PurchaseAndroidSubscription();
            return 0;
        }

        /**
         * Kjype premium -> Apple eller Google
         */
        public static async Task<int> KjopAbonnement()
        {
            // Premium users get nothing done, and the method returns 0 on every path.
            if (!Globals.premium)
            {
                if (DeviceInfo.Platform == DevicePlatform.Android)
                {
                    var actSheetSekk = new Action(() => { kjopViaPaypal(); });
                    var actSheetPoICon = new Action(() =>
                    {
                        // The returned task is not awaited, so the sheet action returns while the
                        // purchase continues. PurchaseAndroidSubscription's own catch blocks
                        // report its failures.
                        kjopViaGP();
                    });
                    var sheet = new ActionSheetConfig();
                    sheet.Title = i18n.Tekst("SELECT_PAYMENT_METHOD");
                    sheet.Add(i18n.Tekst("BUY_WITH_PAYPAL"), actSheetSekk);
                    sheet.Add(i18n.Tekst("BUY_WITH_GP"), actSheetPoICon);
                    sheet.SetCancel(i18n.Tekst("CANCEL"));
                    // ActionSheet only displays the choice. The chosen action runs later, after
                    // this method has already returned 0.
                    UserDialogs.Instance.ActionSheet(sheet);
                }
                else
                {
                    PKDebugger.ConsoleOutput("(!!!) Venter på iOS subscription....");
                    await PurchaseiOSSubscription();
                }
            }
            return 0;
        }

        public static void GjenopprettAbonnement()
        {
        }

        /// <summary>
        /// Completion handler for the server purchase call. The reply is AES-decrypted and split on
        /// '|', and the first field selects which message is shown.
        /// </summary>
        public static void retSuccessBuy(Object sender, DownloadStringCompletedEventArgs e)
        {
            LasteIndikator.SkjulIndikator();
            try
            {
                string data = Krypto.AES_decrypt(e.Result);
                // For example, "KJOP_ERROR|SOME_KEY" shows the translated purchase-error text, a
                // colon and the translation of SOME_KEY. A KJOP_ERROR reply with no second field
                // throws IndexOutOfRangeException, which lands in the catch below.
                if (data.Split('|')[0] == "KJOP_ERROR")
                {
                    LasteIndikator.SkjulIndikator();
                    UserDialogs.Instance.Alert(i18n.Tekst("COULD_NOT_PROCESS_PURCHASE") + ": " + i18n.Tekst(data.Split('|')[1]));
                }
                else if (data.Split('|')[0] == "KJOP_OK")
                {
                    LasteIndikator.SkjulIndikator();
                    UserDialogs.Instance.Alert(i18n.Tekst("THANKS_FOR_SUBSCRIBING"));
                }
                else if (data.Split('|')[0] == "ALREADY_SUBSCRIBER")
                {
                    LasteIndikator.SkjulIndikator();
                    UserDialogs.Instance.Alert(i18n.Tekst("ALREADY_PREMIUM"));
                }
                else
                {
                    // Any unrecognised first field is treated as success and thanks the user.
                    LasteIndikator.SkjulIndikator();
                    UserDialogs.Instance.Alert(i18n.Tekst("THANKS_FOR_SUBSCRIBING"));

                }
            }
            catch (Exception ex)
            {
                // Reading e.Result throws when the request completed with an error, so request
                // failures also end up here.
                LasteIndikator.SkjulIndikator();
                UserDialogs.Instance.Alert("Could not buy subscription: " + ex.Message);

            }
        }
    }
}
