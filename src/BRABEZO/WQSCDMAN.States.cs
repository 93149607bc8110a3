/*
 * Works out a string state code from the selected card's data and its PIN and PUK counters, then
 * redraws the form from a JSON table of states. Each state entry names the panel to show, the
 * texts, images, visibility, enabled buttons and colours, and every text passes through Translate
 * for the selected language. Text box events in the PIN flows set codes in the 11–23 range
 * according to MainPinState. State "30" also keeps a sub-phase in State30Phase that the renewal
 * button and the certificate write drive. Callers set State, and usually LastState, before calling
 * ProcessState, which moves itself to the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using PCSC;
using PCSC.Monitoring;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.X509;
using ICSharpCode.SharpZipLib.Zip;
using System.Text;
using System.Drawing;
using BRABEZO.Properties;
using System.Management;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Ess;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Pkix;
using System.Windows.Forms.VisualStyles;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.IO.Ports;
using RestSharp.Authenticators;
using RestSharp;
using System.Net.Http;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Asn1.CryptoPro;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;

namespace BRABEZO
{
    public partial class WQSCDMAN

    {
        /// <summary>
        /// Looks NewAtrCode up among the values of jCardData's "T0" and "T1" objects. Exact matches
        /// are tried first (T0, then T1), then matches that ignore the first six characters of both
        /// strings. On a hit the property name becomes NewCardType, and NewCardName is replaced by
        /// that type's entry in "CommonNames". With no hit, NewCardName is "N/A" and NewCardType is
        /// empty.
        /// </summary>
        void CheckCardType()
        {
            JObject t0Atrs = (JObject)jCardData["T0"];
            JObject t1Atrs = (JObject)jCardData["T1"];


            if (t0Atrs.Properties().FirstOrDefault(x => x.Value.ToString() == NewAtrCode) != null)
            {
                NewCardName = t0Atrs.Properties().FirstOrDefault(x => x.Value.ToString() == NewAtrCode).Name;
            }
            else if (t1Atrs.Properties().FirstOrDefault(x => x.Value.ToString() == NewAtrCode) != null)
            {
                NewCardName = t1Atrs.Properties().FirstOrDefault(x => x.Value.ToString() == NewAtrCode).Name;
            }
            else if (t0Atrs.Properties().FirstOrDefault(x => x.Value.ToString().Substring(6) == NewAtrCode.Substring(6)) != null)
            {
                // This fallback compares from the seventh character on, so NewAtrCode and every
                // stored value must have at least six characters when the exact lookups fail.
                NewCardName = t0Atrs.Properties().FirstOrDefault(x => x.Value.ToString().Substring(6) == NewAtrCode.Substring(6)).Name;
            }
            else if (t1Atrs.Properties().FirstOrDefault(x => x.Value.ToString().Substring(6) == NewAtrCode.Substring(6)) != null)
            {
                NewCardName = t1Atrs.Properties().FirstOrDefault(x => x.Value.ToString().Substring(6) == NewAtrCode.Substring(6)).Name;
            }
            else
            {
                NewCardName = "N/A";
            }
            if (NewCardName != "N/A")
            {
                NewCardType = NewCardName;
                // The matched type name must be a key in "CommonNames", because its value is read
                // without a check.
                NewCardName = ((JObject)jCardData["CommonNames"])[NewCardType].ToString();
            }
            else
            {
                NewCardType = "";
            }

        }

        /// <summary>
        /// Turns the card count and the selected card's fields into a state code. For example, one
        /// card whose name contains "QSCD", with SelRemainPIN "3" and SelRemainPUK "2", gives "03";
        /// with SelKeySize "2048" that becomes "26".
        /// </summary>
        void CalculateState()
        {

            // On cancellation it returns before any assignment, so State keeps its previous value.
            if (cancelUponEvent.IsCancellationRequested)
                return;
            if (ActiveCards == 0)
            {
                State = "09";
            }
            else if (ActiveCards > 1)
            {
                State = "10";
            }
            else if ((ActiveCards == 1) && (SelCardName != string.Empty) && (SelCardType != string.Empty) && (SelReader != string.Empty) && (SelSerialNumber != string.Empty) && (SelOwner != string.Empty))
            {
                // tries only receives the TryParse output; the values are parsed again with
                // int.Parse once TryParse has succeeded.
                int tries;

                // "SSCD" is tested before "QSCD", so a name that contains both takes this branch.
                if (SelCardName.IndexOf("SSCD") >= 0)
                {
                    // The result is "01" when the remaining PIN count parses to a positive number
                    // or is the literal "N/A". It is "02" for "0", a negative number or any other
                    // unparseable text.
                    if ((int.TryParse(SelRemainPIN, out tries) && (int.Parse(SelRemainPIN) > 0)) || ((SelCardName.IndexOf("SSCD") >= 0) && SelRemainPIN == "N/A"))
                    {
                        State = "01";
                    }
                    else
                    {
                        State = "02";
                    }
                }
                else if ((SelCardName.IndexOf("QSCD") >= 0) && int.TryParse(SelRemainPIN, out tries) && (int.Parse(SelRemainPIN) >= 0))
                {
                    // Here the PIN count is already a non-negative integer. A positive count
                    // selects 03–05 and zero selects 06–08. Within each group, a PUK count above
                    // 1, exactly 1, or anything else (zero, negative or unparseable) picks the
                    // first, second or third code.
                    if (int.TryParse(SelRemainPIN, out tries) && int.Parse(SelRemainPIN) > 0)
                    {
                        if (int.TryParse(SelRemainPUK, out tries) && (int.Parse(SelRemainPUK) > 1))
                        {
                            State = "03";
                        }
                        else if (int.TryParse(SelRemainPUK, out tries) && (int.Parse(SelRemainPUK) > 0))
                        {
                            State = "04";
                        }
                        else
                        {
                            State = "05";
                        }

                    }
                    else
                    {
                        if (int.TryParse(SelRemainPUK, out tries) && (int.Parse(SelRemainPUK) > 1))
                        {
                            State = "06";
                        }
                        else if (int.TryParse(SelRemainPUK, out tries) && (int.Parse(SelRemainPUK) > 0))
                        {
                            State = "07";
                        }
                        else
                        {
                            State = "08";
                        }
                    }
                    // Only "03" and "04" are remapped for 2048-bit keys ("03"→"26", "04"→"27").
                    // Every other code stays the same whatever the key size.
                    if (SelKeySize == "2048" && (State == "03" || State == "04"))
                    {
                        State = State == "03" ? "26" : "27";
                    }
                }
                else
                {
                    // A name containing neither substring, or a "QSCD" name whose PIN count is not
                    // a non-negative integer, ends in "09", the same code as having no card.
                    State = "09";
                }
            }
            else
            {
                // One card is present, but at least one selected field (name, type, reader, serial
                // or owner) is empty.
                State = "09";
            }
        }

        /// <summary>
        /// Draws the current State from its entry in jStatesTransitions, matched on "stateName".
        /// Each section is applied to controls found by name anywhere in the form tree, and the
        /// first match is used. Every entry must have "activePanel", "placeHolders", "labels",
        /// "unvisible", "activeButtons" and "disabledButtons". "imageSource",
        /// "backgroundPictureChange", "visible" and "foreColorChange" are optional.
        /// </summary>
        void ProcessState()
        {

            if (cancelUponEvent.IsCancellationRequested)
                return;
            // A call from a worker thread runs again on the UI thread through a blocking Invoke
            // and then returns, so the rest of the method runs only on the UI thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    ProcessState();
                }));
                return;
            }
            // Checked again because cancellation can be requested while the Invoke was waiting for
            // the UI thread.
            if (cancelUponEvent.IsCancellationRequested)
                return;
            // Logs only a real change. LastState is not updated here; callers set it before
            // changing State.
            if (LastState != State)
                DiagnosticLogger.Log("STATE", LastState + "->" + State);
            JObject description = jStatesTransitions.FirstOrDefault(x => x["stateName"].ToString() == State) as JObject;

            Panel panelToShow = (Panel)this.Controls.Find(description["activePanel"].ToString(), true)[0];
            // Textboxes
            foreach (JProperty jtextbox in description["placeHolders"])
            {
                TextBox textRef = (TextBox)this.Controls.Find(jtextbox.Name, true)[0];
                // Only empty boxes get the placeholder message, so a box that already holds typed
                // input keeps it.
                if (textRef.Text == string.Empty)
                {
                    uiUtil.SendMessage(textRef.Handle, 0x1501, 0, Translate(jtextbox.Value.ToString()));
                }

            }

            // Labels
            foreach (JProperty jlabel in description["labels"])
            {
                // dynamic lets any control type with a Text property be listed, with the property
                // resolved at run time.
                dynamic labelRef = this.Controls.Find(jlabel.Name, true)[0];
                labelRef.Text = Translate(jlabel.Value.ToString());
            }

            // Images
            if (description["imageSource"] != null)
            {
                foreach (JProperty jimage in ((JObject)description["imageSource"]).Properties())
                {
                    dynamic imageRef = this.Controls.Find(jimage.Name, true)[0];
                    System.Resources.ResourceManager rs = Resources.ResourceManager;
                    // The value is a resource name in the project resources, and the object found
                    // is cast to Bitmap.
                    imageRef.Image = (Bitmap)rs.GetObject(jimage.Value.ToString());
                }
            }
            // PIC CHANGE
            if (description["backgroundPictureChange"] != null)
            {
                foreach (JProperty jimage in ((JObject)description["backgroundPictureChange"]).Properties())
                {
                    System.Windows.Forms.Control imageRef = this.Controls.Find(jimage.Name, true)[0];
                    System.Resources.ResourceManager rs = Resources.ResourceManager;
                    imageRef.BackgroundImage = (Bitmap)rs.GetObject(jimage.Value.ToString());
                }
            }

            // Unvisibles
            foreach (string item in (JArray)description["unvisible"])
            {
                // Hiding runs before the optional "visible" list, so a control named in both lists
                // ends up visible.
                this.Controls.Find(item, true)[0].Visible = false;
            }
            // Makes controls visible
            if (description["visible"] != null)
            {
                foreach (string item in (JArray)description["visible"])
                {
                    this.Controls.Find(item, true)[0].Visible = true;
                }
            }
            // Active Buttons
            foreach (string item in (JArray)description["activeButtons"])
            {
                ((Button)this.Controls.Find(item, true)[0]).Enabled = true;
            }
            // Disables Buttons
            foreach (string item in (JArray)description["disabledButtons"])
            {
                ((Button)this.Controls.Find(item, true)[0]).Enabled = false;
            }


            // Fore color change
            if (description["foreColorChange"] != null)
            {
                foreach (JProperty item in ((JObject)description["foreColorChange"]).Properties())
                {
                    // The value is "R,G,B" in decimal. For example, "255,0,0" parses to red.
                    this.Controls.Find(item.Name, true)[0].ForeColor = Color.FromArgb(int.Parse(item.Value.ToString().Split(',')[0]), int.Parse(item.Value.ToString().Split(',')[1]), int.Parse(item.Value.ToString().Split(',')[2]));
                }
            }

            // ovde ide update za lblWrongPIN840
            if ((SelCardType == "IDPrime 830-revB") && (PinCached == ""))
            {
                // This warning is shown only for that card type while no PIN is cached, and hidden
                // in every other case. It overrides whatever the state entry set for it.
                lblWrongPIN840.Visible = true;
            }
            else
            {
                lblWrongPIN840.Visible = false;
            }

            // Brings the panel to the front and docks it to fill the form, so it covers the panels
            // shown before.
            panelToShow.BringToFront();
            panelToShow.Dock = DockStyle.Fill;
            panelToShow.ResumeLayout();
            // In states 26 and 27 the link label shows the message followed by the URL text, and
            // only the URL part is clickable. For example, message "Renew at" and URL "x" give
            // "Renew at x", with LinkArea starting at 9 and length 1. IndexOf takes the first
            // occurrence, so if the URL text also appears in the message, the area starts there.
            if (State == "26" || State == "27")
            {
                var urlText = Translate("ZanoviPorukaURL");
                var fullText = Translate("ZanoviPoruka") + " " + urlText;
                lnkZanoviPoruka.Text = fullText;
                int urlStart = fullText.IndexOf(urlText);
                lnkZanoviPoruka.LinkArea = new LinkArea(urlStart, urlText.Length);
            }
            if (State == "30")
            {
                // State 30's attribute label is not in the state table; it is built here from the
                // selected subject and email each time the state is drawn.
                lblZanavljanjeAtributi.Text = BuildZanavljanjeAtributiText();
            }

        }

        /// <summary>
        /// Returns one line per subject attribute, then a line with the translated "Email" label
        /// and SelEmail. It returns an empty string when both are empty.
        /// </summary>
        private string BuildZanavljanjeAtributiText()
        {
            var sb = new System.Text.StringBuilder();

            if (!string.IsNullOrEmpty(SelSubject))
            {
                var attrs = ParseSubjectAttributes(SelSubject);
                foreach (var attr in attrs)
                    sb.AppendLine(attr);
            }

            if (!string.IsNullOrEmpty(SelEmail))
                sb.AppendLine(Translate("Email") + "=" + SelEmail);

            return sb.ToString();
        }

        /// <summary>
        /// Splits a subject on every '=' instead of on commas, so a value that contains commas
        /// stays whole. A key runs from the last comma before its '=' (or from the previous '='
        /// when there is none) up to the '='. A value runs from after the '=' to the last comma
        /// before the next '=', or to the end. For "CN=Doe, John, O=Org" this gives "CN=Doe, John"
        /// and "O=Org".
        /// </summary>
        private List<string> ParseSubjectAttributes(string subject)
        {
            var result = new List<string>();
            if (string.IsNullOrEmpty(subject)) return result;

            var eqPositions = new List<int>();
            for (int i = 0; i < subject.Length; i++)
            {
                if (subject[i] == '=')
                    eqPositions.Add(i);
            }

            if (eqPositions.Count == 0) return result;

            for (int pairIdx = 0; pairIdx < eqPositions.Count; pairIdx++)
            {
                int eqPos = eqPositions[pairIdx];

                string key;
                if (pairIdx == 0)
                {
                    key = subject.Substring(0, eqPos).Trim();
                }
                else
                {
                    int prevEq = eqPositions[pairIdx - 1];
                    int searchLen = eqPos - prevEq - 1;
                    // LastIndexOf with a start and a count searches backwards only between the two
                    // '=' signs. When the signs are adjacent, searchLen is 0 and the result is -1.
                    int commaPos = searchLen > 0 ? subject.LastIndexOf(',', eqPos - 1, searchLen) : -1;
                    if (commaPos <= prevEq)
                        key = subject.Substring(prevEq + 1, eqPos - prevEq - 1).Trim();
                    else
                        key = subject.Substring(commaPos + 1, eqPos - commaPos - 1).Trim();
                }

                string value;
                if (pairIdx == eqPositions.Count - 1)
                {
                    value = subject.Substring(eqPos + 1).Trim();
                }
                else
                {
                    int nextEq = eqPositions[pairIdx + 1];
                    int searchLen = nextEq - eqPos - 1;
                    // Same backward search, this time between this '=' and the next one, to find
                    // where the value ends. For "CN=Doe, John, O=Org" it finds the comma at index
                    // 12.
                    int commaPos = searchLen > 0 ? subject.LastIndexOf(',', nextEq - 1, searchLen) : -1;
                    if (commaPos <= eqPos)
                        value = subject.Substring(eqPos + 1, nextEq - eqPos - 1).Trim();
                    else
                        value = subject.Substring(eqPos + 1, commaPos - eqPos - 1).Trim();
                }

                // Removes one pair of surrounding double quotes, if present, so quoted values are
                // shown without them.
                if (value.Length >= 2 && value.StartsWith("\"") && value.EndsWith("\""))
                    value = value.Substring(1, value.Length - 2);

                result.Add(key + "=" + value);
            }

            return result;
        }

        /// <summary>
        /// Splits the input on '|' and joins the resolved parts with no separator. A part that
        /// starts with '#' becomes the value of the non-public instance field named by the part
        /// with every '#' removed, and that field must exist and be non-null. Any other non-empty
        /// part is looked up by "code" in jDictionary and replaced by the entry's SelJezik
        /// property. A part with no entry is kept as it is. For example, "UnosPIN|#SelOwner" gives
        /// the translated text directly followed by the owner value.
        /// </summary>
        string Translate(string value)
        {

            string retValue = "";
            string[] parts = value.Split('|');
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (part.IndexOf("#") == 0)
                {
                    retValue += this.GetType().GetField(part.Replace("#", ""), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(this).ToString();
                }
                else
                {
                    if (part.Length > 0)
                    {
                        if (jDictionary.FirstOrDefault(x => x["code"].ToString() == part) == null)
                        {
                            retValue += part;

                        }
                        else
                        {
                            retValue += jDictionary.FirstOrDefault(x => x["code"].ToString() == part)[SelJezik].ToString();
                        }
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Checks the three PIN boxes in order and stops at the first failure. The checks are:
        /// current PIN empty (skipped when kontrola is the current-PIN box itself), new PIN shorter
        /// than 8 or with fewer than three distinct characters, then confirmation mismatch.
        /// Otherwise the PIN is ready. Each outcome has a code in the 12–15 family when
        /// MainPinState is "11" and in the 19–22 family otherwise.
        /// </summary>
        void CalculateStateForPinChange(string kontrola)
        {
            if ((tbTrenutniPin.Text.Length == 0) && (kontrola != "tbTrenutniPin"))
            {
                if (MainPinState == "11")
                {
                    State = "12";
                }
                else
                {
                    State = "19";
                }
            }
            else if ((tbNoviPin.Text.Length < 8) || !CheckPINValueCompl(tbNoviPin.Text))
            {
                if (MainPinState == "11")
                {
                    State = "13";
                }
                else
                {
                    State = "20";
                }
            }
            else if (tbPotvrdaPin.Text != tbNoviPin.Text)
            {
                if (MainPinState == "11")
                {
                    State = "14";
                }
                else
                {
                    State = "21";
                }
            }
            else
            {
                if (MainPinState == "11")
                {
                    State = "15";
                }
                else
                {
                    State = "22";
                }
            }

        }

        /// <summary>
        /// Changing the language redraws the base state and then reapplies the state-30 phase,
        /// which ProcessState does not cover. Overlays that are outside the state table (the PIN
        /// prompt, the wait message and the progress panel) are translated again from their
        /// remembered keys.
        /// </summary>
        private void cmbJezici_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelJezik = cmbJezici.SelectedValue.ToString();
            ProcessState();
            ApplyState30Phase();
            if (UnosPINZaVerif.Visible)
            {
                lblUnosPin830.Text = Translate("UnosPIN");
                btnEnterPINforCheck.Text = Translate("Potvrdi");
                btnOdustaniPIN.Text = Translate("Odustani");
                if (lblErrorPINVerif.Visible)
                    lblErrorPINVerif.Text = Translate("UnetPogresanPIN");
            }
            if (pnlWait.Visible && lblWaitMessage.Visible && !string.IsNullOrEmpty(LastWaitMessageKey))
                lblWaitMessage.Text = Translate(LastWaitMessageKey);
            if (pnlProgressBar.Visible)
            {
                pnlProgressBar.BringToFront();
                pnlProgressBar.Dock = DockStyle.Fill;
                if (!string.IsNullOrEmpty(LastProgressIntroKey))
                    lblProgressIntro.Text = Translate(LastProgressIntroKey);
                if (!string.IsNullOrEmpty(LastProgressStatusKey))
                    lblProgressStatus.Text = Translate(LastProgressStatusKey);
            }
        }

        private void btnPromeniPIN_Click(object sender, EventArgs e)
        {

            // LastState is saved so that ProcessState logs the transition. MainPinState records
            // which flow ("11" or "18") was entered, so later validation picks that flow's code
            // family.
            LastState = State;
            MainPinState = "11";
            State = "11";
            ProcessState();

        }

        private void btnOtkljucajUredjaj_Click(object sender, EventArgs e)
        {
            LastState = State;
            // Same as the PIN change entry, but with MainPinState "18", so validation errors use
            // the 19–22 codes.
            MainPinState = "18";
            State = "18";
            ProcessState();
        }


        private void btnNazad_Click(object sender, EventArgs e)
        {
            // The back button hands control to UpdateUIUponEvent, which is also the handler called
            // after a cancelled redraw in the typing handler.
            UpdateUIUponEvent();
        }

        // hvatam event kad se promene neke prethodne selekcije
        private void Check_Pin_Changes(object sender, EventArgs e)
        {
            // Acts only in the PIN-flow states 11–16 and 18–23; state 17 is not in the list. Only
            // the box that raised the event is checked, and ProcessState then draws the result.
            if ((State != "11") && (State != "12") && (State != "13") && (State != "14") && (State != "15") && (State != "16") && (State != "18") && (State != "19") && (State != "20") && (State != "21") && (State != "22") && (State != "23"))
                return;
            if (((Control)sender).Name == "tbTrenutniPin" && tbTrenutniPin.Text.Length == 0)
            {
                if (MainPinState == "11")
                {
                    State = "12";
                }
                else
                {
                    State = "19";
                }
            }
            else if (((Control)sender).Name == "tbNoviPin" && ((tbNoviPin.Text.Length < 8) || !CheckPINValueCompl(tbNoviPin.Text)))
            {
                if (MainPinState == "11")
                {
                    State = "13";
                }
                else
                {
                    State = "20";
                }
            }
            else if (((Control)sender).Name == "tbPotvrdaPin" && lblErrorNewPIN.Text == string.Empty)
            {
                // The confirmation is compared only while lblErrorNewPIN is empty, so a new-PIN
                // error on screen is not replaced by a confirmation result.
                if (tbPotvrdaPin.Text != tbNoviPin.Text)
                {
                    if (MainPinState == "11")
                    {
                        State = "14";
                    }
                    else
                    {
                        State = "21";
                    }
                }
                else
                {
                    if (MainPinState == "11")
                    {
                        State = "15";
                    }
                    else
                    {
                        State = "22";
                    }
                }

            }
            else if (State == "15" || State == "22")
            {

                // When the sender's own check passes but the state is a ready one, all boxes are
                // checked again. The sender name is passed so that an empty current-PIN box does
                // not flag itself.
                CalculateStateForPinChange(((Control)sender).Name);
            }
            ProcessState();

        }
        // hvatam event kad menjam unutar trenutnog textboxa
        private void Check_Pin_Typing(object sender, EventArgs e)
        {
            // Runs on each edit in the same states as the change handler. Errors are reported only
            // once a later box has content. An empty current PIN is flagged only when the new PIN
            // has text, and a weak or mismatched new PIN only when the confirmation has text. With
            // no error and not yet ready, State returns to MainPinState.
            if ((State != "11") && (State != "12") && (State != "13") && (State != "14") && (State != "15") && (State != "16") && (State != "18") && (State != "19") && (State != "20") && (State != "21") && (State != "22") && (State != "23"))
                return;
            if ((tbTrenutniPin.Text.Length > 0) && (tbNoviPin.Text.Length >= 8 && CheckPINValueCompl(tbNoviPin.Text)) && (tbPotvrdaPin.Text == tbNoviPin.Text))
            {
                if (MainPinState == "11")
                {
                    State = "15";
                }
                else
                {
                    State = "22";
                }

            }

            else if ((tbTrenutniPin.Text.Length == 0) && (tbNoviPin.Text.Length > 0))
            {
                if (MainPinState == "11")
                {
                    State = "12";
                }
                else
                {
                    State = "19";
                }
            }
            else if ((tbNoviPin.Text.Length < 8 || !CheckPINValueCompl(tbNoviPin.Text)) && (tbPotvrdaPin.Text.Length > 0))
            {
                if (MainPinState == "11")
                {
                    State = "13";
                }
                else
                {
                    State = "20";
                }
            }
            else if ((tbPotvrdaPin.Text != tbNoviPin.Text) && (tbPotvrdaPin.Text.Length > 0))
            {
                if (MainPinState == "11")
                {
                    State = "14";
                }
                else
                {
                    State = "21";
                }
            }
            else
            {
                State = MainPinState;
            }

            ProcessState();
            // If cancellation was requested, ProcessState returned without drawing, so the UI is
            // rebuilt through UpdateUIUponEvent instead.
            if (cancelUponEvent.IsCancellationRequested)
                UpdateUIUponEvent();
        }

        /// <summary>
        /// Decides whether the PIN prompt overlay is needed. For any card other than the one type
        /// named here, the prompt is hidden and the cache is cleared. For that type, PinCached's
        /// text before the first '|' is compared with the card type followed by the serial number.
        /// A match means a PIN is already held for this card. Otherwise the prompt is shown with
        /// fresh texts and focus, and the cache is emptied.
        /// </summary>
        void Obezbedi_Unos_RevB()
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() =>
                {
                    Obezbedi_Unos_RevB();
                }));
                return;
            }
            if (SelCardType != "IDPrime 830-revB")
            {
                UnosPINZaVerif.Visible = false;
                PinCached = "";
            }
            else if (PinCached.Split('|')[0] == SelCardType + SelSerialNumber)
            {
                UnosPINZaVerif.Visible = false;
            }
            else
            {
                lblUnosPin830.Text = Translate("UnosPIN");
                btnEnterPINforCheck.Text = Translate("Potvrdi");
                btnOdustaniPIN.Text = Translate("Odustani");
                UnosPINZaVerif.Visible = true;
                tbVerifPIN.Focus();
                PinCached = "";
            }

        }

        bool CheckPINValueCompl(string text)
        {
            // The dictionary is used only as a set of the characters seen.
            Dictionary<char, char> dupePreventer = new Dictionary<char, char>();

            foreach (char item in text.ToCharArray())
            {
                if (!dupePreventer.ContainsKey(item))
                {
                    dupePreventer.Add(item, item);
                }
            }

            // True for three or more distinct characters. For example, "11112222" has two and
            // fails, while "12312312" has three and passes. Length is not checked here; callers
            // require at least 8 characters.
            if ((dupePreventer.Count >= 3))
            {
                return true;
            }

            return false;
        }

        private void Prikazi_Password(object sender, MouseEventArgs e)
        {
            // A button named "btnShowX" controls box "tbX". Pressing it sets PasswordChar to '\0',
            // which shows the text unmasked.
            string senderName = ((Control)sender).Name;
            senderName = "tb" + senderName.Replace("btnShow", "");
            ((TextBox)this.Controls.Find(senderName, true)[0]).PasswordChar = '\0';
        }

        private void Sakrij_Password(object sender, MouseEventArgs e)
        {
            // Releasing the button masks the matching box again with '*'.
            string senderName = ((Control)sender).Name;
            senderName = "tb" + senderName.Replace("btnShow", "");
            ((TextBox)this.Controls.Find(senderName, true)[0]).PasswordChar = '*';
        }

        private void btnPotvrdi_Click(object sender, EventArgs e)
        {
            pnlWait.BringToFront();
            pnlWait.Dock = DockStyle.Fill;
            // Refresh paints the wait panel right away, before the PIN change is started from this
            // handler.
            pnlWait.Refresh();
            ChangePINPUK();


        }

        /// <summary>
        /// Runs ChangePinOnCard on a thread-pool task tied to cancelUponEvent. If the token is
        /// already cancelled, the task does not start. Exceptions are logged by type and message
        /// and are not rethrown.
        /// </summary>
        private void ChangePINPUK()
        {

            if (this.InvokeRequired)
            {
                this.Invoke(new System.Windows.Forms.MethodInvoker(() => ChangePINPUK()));
                return;
            }
            Task.Factory.StartNew(() =>
            {

                try
                {
                    ChangePinOnCard();
                }
                catch (Exception ex)
                {
                    DiagnosticLogger.Log("PIN_CHANGE", $"worker exception={ex.GetType().Name}:{ex.Message}");
                }


            }, cancelUponEvent);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // The OK button reuses the card monitor handler with made-up event data: reader name
            // "DugmeOK", an unknown state and a one-byte ATR.
            CardMonitor_CardRemovedInserted(this, new CardStatusEventArgs("DugmeOK", SCRState.Unknown, new byte[] { 0x00 }));
        }

        private void btnPomoc_Click(object sender, EventArgs e)
        {
           // Opens the help document with the shell's default handler.
           System.Diagnostics.Process.Start("https://help.example/repo/AplikacijaZaPromenuPina.pdf");
        }

        private void lnkZanoviPoruka_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the same translated URL text that is shown inside the link label.
            System.Diagnostics.Process.Start(Translate("ZanoviPorukaURL"));
        }

        /// <summary>
        /// Checks whether a certificate renewal exists for the selected certificate. The button
        /// stays disabled until the finally block. A missing certificate or an empty CDP host goes
        /// straight to state 30's intro. A null signed message or a Result other than "OK" redraws
        /// the current state. Otherwise State becomes "30", and Status picks the phase: "NoRequest"
        /// gives the intro, "Pending" the pending message, "Issued" the issued message, and
        /// anything else the intro.
        /// </summary>
        private async void btnZanoviURokuTrajanja_Click(object sender, EventArgs e)
        {
            btnZanoviURokuTrajanja.Enabled = false;
            try
            {
                SetWaitMessageKey("ZanavljanjeProveraZahteva");
                pnlWait.BringToFront();
                pnlWait.Dock = DockStyle.Fill;
                pnlWait.Refresh();

                var oldCert = ContainerNameHelper.LoadFromUserStore(SelThumbprint);
                if (oldCert == null)
                {
                    LastState = State;
                    State = "30";
                    ProcessState();
                    EnterIntroPhase();
                    return;
                }

                // Building the signed message runs on the thread pool, so the UI thread stays free
                // while it works.
                string signedMessage = await Task.Run(() => SignedMessageBuilder.BuildSignedMessage(oldCert));
                if (signedMessage == null)
                {
                    // State is unchanged here. Redrawing brings the state's panel back in front of
                    // the wait panel.
                    ProcessState();
                    return;
                }

                string cdpUrl = CdpHelper.ExtractHostFromCdp(oldCert);
                if (string.IsNullOrEmpty(cdpUrl))
                {
                    LastState = State;
                    State = "30";
                    ProcessState();
                    EnterIntroPhase();
                    return;
                }

                var availReq = new JObject
                {
                    { "SignedMessage", signedMessage },
                    { "SerijskiBrojSertifikata", oldCert.SerialNumber },
                    { "ThumbprintSertifikata", oldCert.Thumbprint }
                };

                JObject availResponse = await HttpRenewalClient.PostJsonAsync(cdpUrl, "CheckCertificateReissueRequestKESPKCS10", availReq);

                if (availResponse["Result"]?.ToString() != "OK")
                {
                    ProcessState();
                    return;
                }

                LastState = State;
                State = "30";
                ProcessState();

                string status = availResponse["Status"]?.ToString();

                if (status == "NoRequest")
                {
                    EnterIntroPhase();
                    return;
                }

                if (status == "Pending")
                {
                    // A missing RequestId is stored as 0.
                    SelRequestId = availResponse["RequestId"]?.Value<int>() ?? 0;
                    EnterPendingMessagePhase();
                    return;
                }

                if (status == "Issued")
                {
                    SelRequestId = availResponse["RequestId"]?.Value<int>() ?? 0;
                    string certB64 = availResponse["Certificate"]?.ToString();
                    EnterIssuedMessagePhase(certB64);
                    return;
                }

                EnterIntroPhase();
            }
            catch (System.Exception ex)
            {
                DiagnosticLogger.Log("ERROR", "Renewal check: " + ex.Message);
                // After any exception the current state is drawn again, which takes down the wait
                // panel.
                ProcessState();
            }
            finally
            {
                // Runs on every exit path, including the early returns, so the wait message is
                // cleared and the button is enabled again.
                SetWaitMessage(null);
                btnZanoviURokuTrajanja.Enabled = true;
            }
        }

        void EnterIntroPhase()
        {
            // Each Enter method clears the stored error key and response, so ApplyState30Phase
            // does not show an old error again after a language change.
            State30Phase = "Intro";
            State30LastErrorKey = null;
            State30LastErrorResponse = null;
            ApplyIntroUI();
        }

        void EnterPendingMessagePhase()
        {
            State30Phase = "PendingMessage";
            State30LastErrorKey = null;
            State30LastErrorResponse = null;
            ApplyPendingMessageUI();
        }

        /// <summary>
        /// Stores the issued certificate, shows the PIN prompt in front, and subscribes
        /// onWriteCertificateToCard to ActionUponPINEnterAndVerified. Each call adds one more
        /// subscription.
        /// </summary>
        void EnterIssuedMessagePhase(string certB64)
        {
            State30Phase = "IssuedMessage";
            State30LastErrorKey = null;
            State30LastErrorResponse = null;
            SelIzdatiCertB64 = certB64;
            ApplyIssuedMessageUI();

            lblUnosPin830.Text = Translate("UnosPIN");
            btnEnterPINforCheck.Text = Translate("Potvrdi");
            btnOdustaniPIN.Text = Translate("Odustani");
            lblErrorPINVerif.Visible = false;
            tbVerifPIN.Text = "";
            UnosPINZaVerif.BringToFront();

            UnosPINZaVerif.Visible = true;
            tbVerifPIN.Focus();
            ActionUponPINEnterAndVerified += onWriteCertificateToCard;
        }

        void onWriteCertificateToCard(object sender, EventArgs e)
        {
            // Unsubscribes first, so that one subscription leads to exactly one write, even when
            // the handler then runs again on the UI thread.
            ActionUponPINEnterAndVerified -= onWriteCertificateToCard;
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => onWriteCertificateToCard(sender, e)));
                return;
            }
            // Shows the progress panel on the UI thread before the write starts on a thread-pool
            // task tied to cancelUponEvent.
            SetProgressIntro("ZanavljanjeUpisUToku", 6);
            pnlProgressBar.BringToFront();
            pnlProgressBar.Dock = DockStyle.Fill;
            pnlProgressBar.Visible = true;
            pnlProgressBar.Refresh();
            lblZanavljanjeGreska.Visible = false;
            Task.Factory.StartNew(() => WriteCertificateToCard(sender, e), cancelUponEvent);
        }

        void ApplyState30Phase()
        {
            // Does nothing outside state 30 or when no phase is set. A phase name not in the
            // switch changes no controls.
            if (State != "30" || State30Phase == null) return;
            switch (State30Phase)
            {
                case "Intro":
                    ApplyIntroUI();
                    break;
                case "OTPSent":
                    ApplyOTPSentUI();
                    break;
                case "PendingMessage":
                    ApplyPendingMessageUI();
                    break;
                case "IssuedMessage":
                    ApplyIssuedMessageUI();
                    break;
                case "Greska":
                    ApplyGreskaUI();
                    break;
                case "Success":
                    ApplySuccessUI();
                    break;
                case "SuccessCardWrite":
                    ApplyCardWriteSuccessUI();
                    break;
            }
            // The stored error is shown again after the phase's controls, so error texts follow
            // the current language.
            if (State30LastErrorKey != null)
                ShowErrorTexts(State30LastErrorKey, State30LastErrorResponse);
        }

        void ApplyIntroUI()
        {
            // Hides every renewal-confirmation control before showing the intro set, so nothing
            // from another phase stays visible.
            HideAllPotvrdaZanavljanjaControls();
            ShowPotvrdaZanavljanjaIntroControls();
        }

        void ApplyGreskaUI()
        {
            // Can be called from worker threads, so it moves itself to the UI thread with Invoke
            // first.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(() => ApplyGreskaUI()));
                return;
            }
            HideAllPotvrdaZanavljanjaControls();
            // The error screen keeps the error that ShowError has just written.
            lblZanavljanjeGreska.Visible = true;
        }

    }
}
