/*
 * Shows the parsed details of one selected time stamp, either a full TSA response or a bare token,
 * and lets the user view the TSA certificate or save the request, response or token to disk. The
 * constructor fills two observable lists of label/value pairs by parsing the stamp bytes. Parsing
 * also verifies the stamp: the source file's hash is checked against the message imprint, the
 * signature is checked with the signer certificate, and the certificate chain is built at the
 * generation time. Any error text from these checks is added as a row rather than thrown. The save
 * commands open WinForms save dialogs and can also copy the source file next to the saved stamp,
 * depending on settings.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Store;
using QTSAKlient2.Enums;
using QTSAKlient2.Models;
using QTSAKlient2.Properties;
using QTSAKlient2.Utils;
using QTSAKlient2.Views;
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;


namespace QTSAKlient2.ViewModels
{
	/// <summary>
	/// viewmodel for time stamp details
	/// </summary>
	public class TimeStampDetailsViewModel : BaseViewModel
	{
		/// <summary>
		/// Logger for this type, used for parse, verify and save failures.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		#region private fiedls

		/// <summary>
		/// Used only to switch the main window to the about view when parsing fails.
		/// </summary>
		private MainWindowViewModel _vmMainWin;
		/// <summary>
		/// Owner window for every message box, and the source of the native handle for the
		/// certificate dialog.
		/// </summary>
		private MainWindowView _mainWinView;
		/// <summary>
		/// Backing field for TimeStampDetailsIsVisible. The constructor sets it to true, and it
		/// goes false only when the parsed stamp has no token.
		/// </summary>
		private bool _timeStampDetailsIsVisible = false;
		
		#endregion private fields

		#region constructor

		/// <summary>
		/// constructor
		/// </summary>
		public TimeStampDetailsViewModel(MainWindowViewModel vmMainWin, TimeStampReqRes selectedTimeStamp, MainWindowView mainWinView)
		{
			// The fields and SelectedTimeStamp must be set before ParseResponse runs, because it
			// reads them and may show messages on the view.
			_vmMainWin = vmMainWin;
			_mainWinView = mainWinView;
			SelectedTimeStamp = selectedTimeStamp;

			InitCommands();

			// The collections must exist before ParseResponse, which only appends to them.
			GeneralDetails = new ObservableCollection<Tuple<string, string>>();
			TimeStampDetails = new ObservableCollection<Tuple<string, string>>();

			// Set to true before parsing so the parse methods can turn it off when no token is
			// present.
			TimeStampDetailsIsVisible = true;

			// Runs last, because it needs the stamp, the view and both collections. On failure it
			// shows an error and navigates the main window away rather than throwing.
			ParseResponse();
		}

		#endregion constructor

		#region public fields

		/// <summary>
		/// The stamp being inspected. Its TimeStampResponse bytes hold either a whole response or a
		/// bare token, as TimeStampFileType says.
		/// </summary>
		public TimeStampReqRes SelectedTimeStamp { get; set; }
		
		/// <summary>
		/// File paths and the verification result, as label/value rows in the order they were
		/// added.
		/// </summary>
		public ObservableCollection<Tuple<string, string>> GeneralDetails { get; set; }
		
		/// <summary>
		/// Fields read from the token (issuer, time, policy, accuracy, version, serial, hash and
		/// signature algorithms, nonce). Empty when no token is present.
		/// </summary>
		public ObservableCollection<Tuple<string, string>> TimeStampDetails { get; set; }

		public bool TimeStampDetailsIsVisible
		{
			get { return _timeStampDetailsIsVisible; }
			set
			{
				_timeStampDetailsIsVisible = value;
				OnPropertyChanged(nameof(TimeStampDetailsIsVisible));
			}
		}

		#endregion public fields

		#region commands

		/// <summary>
		/// The commands are created in InitCommands and each wraps the public method of matching
		/// name.
		/// </summary>
		public ICommand CommandShowTsaCert { get; set; }
		
		public ICommand CommandSaveTimeStampRequest { get; set; }

		public ICommand CommandSaveTimeStamp { get; set; }

		public ICommand CommandSaveTimeStampToken { get; set; }
		
		/// <summary>
		/// Gets a token from the bytes: from the response when the type is a response, or by
		/// wrapping the CMS data when the type is a token. It then opens the system certificate
		/// dialog for each embedded certificate whose issuer DN matches the signer's issuer. If
		/// several certificates match, each one opens its own dialog in turn. An unknown type
		/// throws, and the exception is caught below and reported as a generic error.
		/// </summary>
		public void ShowTsaCert()
		{
			try
			{
				TimeStampToken tsToken = null;

				// in case tsa response
				if (SelectedTimeStamp.TimeStampFileType == TimeStampReqRes.FileTypeResponse)
				{
					var tsResponse = new TimeStampResponse(SelectedTimeStamp.TimeStampResponse);
					tsToken = tsResponse.TimeStampToken;
				}
				// else in case tsa token
				else if (SelectedTimeStamp.TimeStampFileType == TimeStampReqRes.FileTypeToken)
				{					
					var cmsSignedData = new CmsSignedData(SelectedTimeStamp.TimeStampResponse);					
					tsToken = new TimeStampToken(cmsSignedData);
				}
				else
				{
					throw new Exception(Properties.Resources.TsDetailsVM_UnsupportedType);
				}

				if (tsToken != null)
				{
					// GetMatches(null) returns every certificate in the token's store. It is
					// copied into an ArrayList before enumeration.
					foreach (Org.BouncyCastle.X509.X509Certificate cert in new ArrayList(tsToken.GetCertificates("Collection").GetMatches(null)))
					{
						// Both sides are rendered with the same reversed-order option and an empty
						// symbol table, so the string comparison sees matching formats.
						if (cert.IssuerDN.ToString(true, new Hashtable()) == tsToken.SignerID.Issuer.ToString(true, new Hashtable()))
						{
							var x509Cert = new X509Certificate2(cert.GetEncoded());
							// The handle of the main window makes it the owner of the modal
							// certificate dialog.
							IntPtr hwnd = new WindowInteropHelper(_mainWinView).Handle;
							X509Certificate2UI.DisplayCertificate(x509Cert, hwnd);
						}
					}
				}
				else
				{
					// Reached when the response carries no token, for example when the TSA
					// rejected the request.
					Messages.MsgError(QTSAKlient2.Properties.Resources.TsDetailsVM_CantShowTsaCert, _mainWinView);
				}
			}
			catch (Exception ex)
			{
				log.Error("Error while displaying tsa certificate - " + ex.ToString());
				Messages.MsgError(QTSAKlient2.Properties.Resources.TsDetailsVM_CantShowTsaCert, _mainWinView);			
			}
		}
		
		/// <summary>
		/// Writes the stored request bytes to a user-chosen .tsreq file. Unlike the other save
		/// methods, it never copies the source file.
		/// </summary>
		public void SaveTimeStampRequest()
		{
			try
			{
				// The request bytes are present only when the request was kept with the stamp.
				// Otherwise the user gets an error instead of a dialog.
				if (SelectedTimeStamp.TimeStampRequest != null)
				{
					// save time stamp request
					using (System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog())
					{
						FileInfo origfile = new FileInfo(SelectedTimeStamp.SourceFilePath);
						// Automatic extension handling and the dialog's own overwrite prompt are
						// both off. The extension is appended by hand below, and the overwrite
						// question is asked only after the final name is known.
						sfd.AddExtension = false;
						sfd.DefaultExt = ".tsreq";
						sfd.OverwritePrompt = false;
						sfd.Title = Properties.Resources.TsDetailsVM_SaveTsreqTitle;
						// The default name keeps the source file's full name and adds the suffix,
						// e.g. report.pdf becomes report.pdf.tsreq.
						sfd.FileName = origfile.Name + ".tsreq";
						sfd.InitialDirectory = origfile.DirectoryName;
						sfd.Filter = Properties.Resources.TsDetailsVM_Tsreq + "|*.tsreq|" + Properties.Resources.CreateTsVM_Allfiles + "|*.*";

						if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						{
							FileInfo fileToSave = new FileInfo(sfd.FileName);
							// Any other extension is kept and .tsreq is added to it, e.g. x.txt
							// becomes x.txt.tsreq. The existence check then runs against that
							// final name.
							if (fileToSave.Extension != ".tsreq")
							{
								sfd.FileName += ".tsreq";
								fileToSave = new FileInfo(sfd.FileName);
							}

							// Short-circuit: the yes/no prompt appears only when the target file
							// already exists, and answering no skips the write silently.
							if (!File.Exists(fileToSave.FullName) || Messages.MsgYesNo(Properties.Resources.TimeStampDetailsVM_FileExistsPart1 + " " + fileToSave.Name + " " + Properties.Resources.TimeStampDetailsVM_FileExistsPart2, _mainWinView))
							{
								File.WriteAllBytes(sfd.FileName, SelectedTimeStamp.TimeStampRequest);
							}
						}
					}
				}
				else
				{
					Messages.MsgError(Resources.TsDetailsVM_CantSaveTsreq, _mainWinView);
				}
			}
			catch (Exception ex)
			{
				Messages.MsgError(Resources.TsDetailsVM_ErrorWhileSavingTsreq + " - " + ex.Message, _mainWinView);
				log.Error("Error while saving time stamp request - " + ex.ToString());
			}
		}

		/// <summary>
		/// Saves the raw response bytes unchanged as .tsr, and then optionally copies the source
		/// file. It is allowed only when the stamp is a full response, because a bare token has no
		/// response wrapper to save.
		/// </summary>
		public void SaveTimeStamp()
		{
			try
			{
				// in case tsa response
				if (SelectedTimeStamp.TimeStampFileType == TimeStampReqRes.FileTypeResponse)
				{
					using (System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog())
					{
						FileInfo origFile = new FileInfo(SelectedTimeStamp.SourceFilePath);
						sfd.AddExtension = false;
						sfd.DefaultExt = ".tsr";
						sfd.Title = Resources.TsDetailsVM_SaveTsrTitle;
						sfd.OverwritePrompt = false;
						sfd.FileName = origFile.Name + ".tsr";
						sfd.InitialDirectory = origFile.DirectoryName;
						sfd.Filter = Properties.Resources.TsDetailsVM_TsrFile + "|*.tsr|" + Resources.CreateTsVM_Allfiles + "|*.*";

						if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
						{
							FileInfo fileToSave = new FileInfo(sfd.FileName);
							if (fileToSave.Extension != ".tsr")
							{
								sfd.FileName += ".tsr";
								fileToSave = new FileInfo(sfd.FileName);
							}

							if (File.Exists(fileToSave.FullName))
							{
								if (!Messages.MsgYesNo(Properties.Resources.TimeStampDetailsVM_FileExistsPart1 + " " + fileToSave.Name + " " + Properties.Resources.TimeStampDetailsVM_FileExistsPart2, _mainWinView))
								{
									return;
								}
							}
							// The write happens only after the overwrite check has passed.
							// SaveSourceFile runs only after a successful write.
							File.WriteAllBytes(sfd.FileName, SelectedTimeStamp.TimeStampResponse);
							SaveSourceFile(fileToSave, origFile);
						}
					}
				}
				else
				{
					Messages.MsgError(Resources.TsDetailsVM_CantSaveTsr, _mainWinView);
				}
			}
			catch (Exception ex)
			{
				Messages.MsgError(Resources.TsDetailsVM_ErrorWhileSavingTsr + " - " + ex.Message, _mainWinView);
				log.Error("Error while saving whole time stamp response - " + ex.ToString());
			}
		}

		/// <summary>
		/// Saves the token part as .tst for either stamp type. The dialog is shown before the type
		/// is checked, so for an unsupported type the user picks a name first and then sees the
		/// error from the catch block.
		/// </summary>
		public void SaveTimeStampToken()
		{
			try
			{
				using (System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog())
				{
					FileInfo origFile = new FileInfo(SelectedTimeStamp.SourceFilePath);
					sfd.AddExtension = false;
					sfd.DefaultExt = ".tst";
					sfd.OverwritePrompt = false;
					sfd.Title = Properties.Resources.TsDetailsVM_SaveTstTitle;
					sfd.FileName = origFile.Name + ".tst";
					sfd.InitialDirectory = origFile.DirectoryName;
					sfd.Filter = Properties.Resources.TsDetailsVM_TstFile + "|*.tst|" + Properties.Resources.CreateTsVM_Allfiles + "|*.*";

					if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						FileInfo fileToSave = new FileInfo(sfd.FileName);
						if (fileToSave.Extension != ".tst")
						{
							sfd.FileName += ".tst";
							fileToSave = new FileInfo(sfd.FileName);
						}

						// in case tsa response
						if (SelectedTimeStamp.TimeStampFileType == TimeStampReqRes.FileTypeResponse)
						{
							// For a response, the token is taken out of the response and
							// re-encoded. A response without a token throws here, and the catch
							// reports it.
							TimeStampResponse tsResponse = new TimeStampResponse(SelectedTimeStamp.TimeStampResponse);
							byte[] tst = tsResponse.TimeStampToken.GetEncoded();

							if (File.Exists(fileToSave.FullName))
							{
								if (!Messages.MsgYesNo("Soubor " + fileToSave.Name + " již existuje. Chcete jej nahradit?", _mainWinView))
								{
									return;
								}
							}
							File.WriteAllBytes(sfd.FileName, tst);
							SaveSourceFile(fileToSave, origFile);
						}
						// else in case tsa token
						else if (SelectedTimeStamp.TimeStampFileType == TimeStampReqRes.FileTypeToken)
						{
							// For a bare token, the stored bytes are parsed as CMS signed data and
							// re-encoded through the token object. This also means bytes that
							// cannot be parsed are rejected before anything is written.
							CmsSignedData tst = new CmsSignedData(SelectedTimeStamp.TimeStampResponse);
							TimeStampToken tsToken = new TimeStampToken(tst);

							byte[] resToSave = tsToken.GetEncoded();

							if (File.Exists(fileToSave.FullName))
							{
								if (!Messages.MsgYesNo(Properties.Resources.TimeStampDetailsVM_FileExistsPart1 + " " + fileToSave.Name + " " + Properties.Resources.TimeStampDetailsVM_FileExistsPart2, _mainWinView))
								{
									return;
								}
							}
							File.WriteAllBytes(sfd.FileName, resToSave);
							SaveSourceFile(fileToSave, origFile);
						}
						else
						{
							// This exception is caught below and shown as a token save error.
							throw new Exception(Resources.TsDetailsVM_UnsupportedTsForm);
						}
					}
				}
			}
			catch (Exception ex)
			{
				Messages.MsgError(Resources.TsDetailsVM_ErrorWhileSavingTst + " - " + ex.Message, _mainWinView);
				log.Error("Error while saving time stamp token - " + ex.ToString());
			}
		}

		#endregion commands

		#region private methods

		/// <summary>
		/// Binds each command to its method. This runs in the constructor before the view can bind
		/// to the command properties.
		/// </summary>
		private void InitCommands()
		{
			CommandShowTsaCert = new CommandGeneric(ShowTsaCert, null);

			CommandSaveTimeStampRequest = new CommandGeneric(SaveTimeStampRequest, null);

			CommandSaveTimeStamp = new CommandGeneric(SaveTimeStamp, null);

			CommandSaveTimeStampToken = new CommandGeneric(SaveTimeStampToken, null);
		}

		/// <summary>
		/// parse time stamp response or token and verify it
		/// </summary>
		private void ParseResponse()
		{
			try
			{
				// A null stamp leaves both lists empty. A type that is neither response nor token
				// also adds no rows.
				if (SelectedTimeStamp != null)
				{
					log.Info("Start parsing time stamp to view details - " + SelectedTimeStamp.TimeStampFilePath + ", type - " + SelectedTimeStamp.TimeStampFileType);

					// in case tsa response
					if (SelectedTimeStamp.TimeStampFileType == TimeStampReqRes.FileTypeResponse)
					{
						// Constructing the response parses its bytes, so malformed data throws
						// here and ends in the catch below. Exceptions from the parse and verify
						// helpers arrive there as well, including a missing source file.
						TimeStampResponse tsResponse = new TimeStampResponse(SelectedTimeStamp.TimeStampResponse);
						ParseTimeStampResponse(tsResponse);
					}
					// else in case tsa token
					else if (SelectedTimeStamp.TimeStampFileType == TimeStampReqRes.FileTypeToken)
					{
						CmsSignedData cmsSignedData = new CmsSignedData(SelectedTimeStamp.TimeStampResponse);
						TimeStampToken tsToken = new TimeStampToken(cmsSignedData);
						ParseTimeStampToken(tsToken);
					}				
				}
			}
			catch (Exception ex)
			{
				log.Error("Error while parsing response to view details. Exception details - " + ex.ToString());
				Messages.MsgError(Resources.TsDetailsVM_CantViewTsDetails + " - " + ex.Message, _mainWinView);
				// After a parse failure, the main window shows the about view instead of a
				// half-filled details page.
				_vmMainWin.GoUcAbout();
			}
		}

		/// <summary>
		/// Fills both lists from a response and then appends the verification result. The stamp
		/// type row appears only for the two known TSA types. A response without a token hides the
		/// details section but is still verified for its status.
		/// </summary>
		private void ParseTimeStampResponse(TimeStampResponse response)
		{
			try
			{
				if (SelectedTimeStamp.TsType == TimeStampReqRes.TsTypeTsa)
				{
					GeneralDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TsType, Properties.Resources.TsDetailsVM_TsaDescription));
				}
				else if (SelectedTimeStamp.TsType == TimeStampReqRes.TsTypeAtsa)
				{
					GeneralDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TsType, Properties.Resources.TsDetailsVM_AtsaDescription));
				}

				FileInfo tsFileInfo = new FileInfo(SelectedTimeStamp.TimeStampFilePath);
				GeneralDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TsFilePath, tsFileInfo.FullName));
				GeneralDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TsSourceFilePath, SelectedTimeStamp.SourceFilePath));

				if (response.TimeStampToken != null)
				{
					TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TsaCertIssuer, response.TimeStampToken.SignerID.Issuer.ToString()));
					// The generation time comes from the stamp model as stored, not from the
					// token. The token path formats it from the token instead.
					TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_GenTime, SelectedTimeStamp.GenTime));
					TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_OidPolicy, response.TimeStampToken.TimeStampInfo.Policy));
					// Only one accuracy row is shown, and millis wins over micros, which wins over
					// seconds. For example, an accuracy of 1 s and 500 ms shows only "500 ms".
					if (response.TimeStampToken.TimeStampInfo.Accuracy?.Millis != null)
					{
						TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TimeAccuracy, response.TimeStampToken.TimeStampInfo.Accuracy.Millis.PositiveValue.ToString() + " ms"));
					}
					else if (response.TimeStampToken.TimeStampInfo.Accuracy?.Micros != null)
					{
						TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TimeAccuracy, response.TimeStampToken.TimeStampInfo.Accuracy.Micros.PositiveValue.ToString() + " μs"));
					}
					else if (response.TimeStampToken.TimeStampInfo.Accuracy?.Seconds != null)
					{
						TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TimeAccuracy, response.TimeStampToken.TimeStampInfo.Accuracy.Seconds.PositiveValue.ToString() + " s"));
					}
					TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_Version, response.TimeStampToken.TimeStampInfo.TstInfo.Version.ToString()));
					// The serial is shown in decimal with uppercase hex after it, e.g. 255 becomes
					// "255 (FF)".
					TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_SerialNumber, response.TimeStampToken.TimeStampInfo.SerialNumber.ToString() + " (" + response.TimeStampToken.TimeStampInfo.SerialNumber.ToString(16).ToUpper() + ")"));

					// The imprint hash OID is looked up in the configured algorithm list. When
					// there is no match, no hash algorithm row is added.
					foreach (ShaAlgorithmType algType in Manager.Instance.SettingsManager.TsaShaAlogirthms)
					{
						if (algType.Oid == response.TimeStampToken.TimeStampInfo.MessageImprintAlgOid)
						{
							TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_ShaAlgorithm, algType.Name));
							break;
						}
					}

					if (response.TimeStampToken.TimeStampInfo.Nonce != null)
					{
						TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_Nonce, response.TimeStampToken.TimeStampInfo.Nonce.ToString() + " (" + response.TimeStampToken.TimeStampInfo.Nonce.ToString(16).ToUpper() + ")"));
					}
				}
				else
				{
					// With no token, only general rows and the status-based verification remain
					// visible.
					TimeStampDetailsIsVisible = false;
				}

				// An empty or null result means every check passed.
				string errVerify = VerifyTSResponse(response);
				if (string.IsNullOrWhiteSpace(errVerify))
				{
					GeneralDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_VerifyResult, Properties.Resources.TsDetailsVM_VerifyOk));
				}
				else
				{
					GeneralDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_VerifyResult, Properties.Resources.TsDetailsVM_VerifyError));
					// AppendLine in the verifiers ends each message with a line break, which is
					// replaced by a space so the detail fits one row.
					errVerify = errVerify.Replace("\r\n", " ");									
					GeneralDetails.Add(new Tuple<string, string>("Detail chyby", errVerify));
				}

				if (response.TimeStampToken != null)
				{
					// Only the first non-null signer is described. Digest and signature algorithm
					// OIDs are shown by their .NET friendly names.
					var sigInfoStore = response.TimeStampToken.ToCmsSignedData().GetSignerInfos();

					foreach (SignerInformation signer in sigInfoStore.GetSigners())
					{
						if (signer != null)
						{
							var digestOid = new System.Security.Cryptography.Oid(signer.DigestAlgOid);
							var encryptionOid = new System.Security.Cryptography.Oid(signer.EncryptionAlgOid);
							TimeStampDetails.Add(new Tuple<string, string>("Algoritmus podpisu", digestOid.FriendlyName + ", " + encryptionOid.FriendlyName));
							break;
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Does the same as ParseTimeStampResponse for a bare token, but has no status and no stamp
		/// type row. Here the signature algorithm row comes before the verification rows. The
		/// null-token branch is not reached from ParseResponse, because the constructor there
		/// either returns an object or throws.
		/// </summary>
		private void ParseTimeStampToken(TimeStampToken token)
		{
			try
			{
				FileInfo tsFileInfo = new FileInfo(SelectedTimeStamp.TimeStampFilePath);
				GeneralDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TsFilePath, tsFileInfo.FullName));
				GeneralDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TsSourceFilePath, SelectedTimeStamp.SourceFilePath));

				if (token != null)
				{
					TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TsaCertIssuer, token.SignerID.Issuer.ToString()));
					// The token's GenTime is formatted with FFF, so trailing zero fractions are
					// dropped, e.g. .500 prints as .5.
					TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_GenTime, token.TimeStampInfo.GenTime.ToString("yyyy/MM/dd HH:mm:ss.FFF")));
					TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_OidPolicy, token.TimeStampInfo.Policy));
					if (token.TimeStampInfo.Accuracy?.Millis != null)
					{
						TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TimeAccuracy, token.TimeStampInfo.Accuracy.Millis.PositiveValue.ToString() + " ms"));
					}
					else if (token.TimeStampInfo.Accuracy?.Micros != null)
					{
						TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TimeAccuracy, token.TimeStampInfo.Accuracy.Micros.PositiveValue.ToString() + " μs"));
					}
					else if (token.TimeStampInfo.Accuracy?.Seconds != null)
					{
						TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_TimeAccuracy, token.TimeStampInfo.Accuracy.Seconds.PositiveValue.ToString() + " s"));
					}					
					TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_Version, token.TimeStampInfo.TstInfo.Version.ToString()));
					TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_SerialNumber, token.TimeStampInfo.SerialNumber.ToString() + " (" + token.TimeStampInfo.SerialNumber.ToString(16).ToUpper() + ")"));
					
					foreach (ShaAlgorithmType algType in Manager.Instance.SettingsManager.TsaShaAlogirthms)
					{
						if (algType.Oid == token.TimeStampInfo.MessageImprintAlgOid)
						{
							TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_ShaAlgorithm, algType.Name));
							break;
						}
					}

					if (token.TimeStampInfo.Nonce != null)
					{
						TimeStampDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_Nonce, token.TimeStampInfo.Nonce.ToString() + " (" + token.TimeStampInfo.Nonce.ToString(16).ToUpper() + ")"));
					}					

					// Reads the signer's algorithms from the CMS form of the token, stopping at
					// the first signer found.
					var sigInfoStore = token.ToCmsSignedData().GetSignerInfos();

					foreach (SignerInformation signer in sigInfoStore.GetSigners())
					{
						if (signer != null)
						{
							var digestOid = new System.Security.Cryptography.Oid(signer.DigestAlgOid);
							var encryptionOid = new System.Security.Cryptography.Oid(signer.EncryptionAlgOid);
							TimeStampDetails.Add(new Tuple<string, string>("Algoritmus podpisu", digestOid.FriendlyName + ", " + encryptionOid.FriendlyName));
							break;
						}
					}
				}
				else
				{
					TimeStampDetailsIsVisible = false;
				}

				// Verification comes after all detail rows, so the result rows are the last rows
				// of GeneralDetails.
				string errVerify = VerifyTSToken(token);
				if (string.IsNullOrWhiteSpace(errVerify))
				{
					GeneralDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_VerifyResult, Properties.Resources.TsDetailsVM_VerifyOk));
				}
				else
				{
					errVerify = errVerify.Replace("\r\n", " ");
					GeneralDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_VerifyResult, Properties.Resources.TsDetailsVM_VerifyError));
					GeneralDetails.Add(new Tuple<string, string>(Properties.Resources.TsDetailsVM_ErrorDetail, errVerify));
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// verify the time stamp response
		/// </summary>
		private string VerifyTSResponse(TimeStampResponse tsResponse)
		{
			// Collects the status failure text and then the token errors into one string. An empty
			// result means the response was granted and its token, if any, passed.
			StringBuilder sbError = new StringBuilder();

			// verify status
			if (tsResponse.Status != (int)TimeStampResponseStatus.Granted && tsResponse.Status != (int)TimeStampResponseStatus.GrantedWithMods)
			{
				// With no fail info the code falls back to 0, and a null description becomes an
				// empty line. The line break alone still makes the result non-blank, so a rejected
				// status always counts as an error.
				sbError.AppendLine(GetEnumDesrciption.GetTsrPkiFailureInfo(tsResponse.GetFailInfo()?.IntValue ?? 0) ?? "");
			}
			
			// verify token
			if (tsResponse.TimeStampToken != null)
			{
				// A response without a token is judged by status alone.
				string verifyToken = VerifyTSToken(tsResponse.TimeStampToken);
				if (!string.IsNullOrWhiteSpace(verifyToken))
				{
					sbError.Append(verifyToken);
				}
			}
			// Returns an empty string, never null, when nothing failed. Callers test it with
			// IsNullOrWhiteSpace.
			return sbError.ToString();
		}

		/// <summary>
		/// verify the time stamp token
		/// </summary>
		private string VerifyTSToken(TimeStampToken tsToken)
		{
			// Rehashes the source file with the imprint's algorithm and compares the result with
			// the imprint. It then checks the signature and chain, and returns null when no errors
			// were collected. Opening the source file throws if it is missing, and the exception
			// reaches the caller.
			StringBuilder sbError = new StringBuilder();
			
			// verify message imprint value
			string messageImprintAlgOid = tsToken.TimeStampInfo.MessageImprintAlgOid;
			// get hash algorithm
			HashAlgorithm hash = null;

			// get source file
			FileStream fsFile = new FileStream(SelectedTimeStamp.SourceFilePath, FileMode.Open, FileAccess.Read);

			// Only SHA-1, SHA-256 and SHA-512 are recognised. Any other OID adds an error and
			// leaves hash null, which skips both imprint checks, but the signature is still
			// verified.
			switch (messageImprintAlgOid)
			{
				case "1.3.14.3.2.26":
					hash = SHA1.Create();
					hash.ComputeHash(fsFile);
					break;
				case "2.16.840.1.101.3.4.2.1":
					hash = SHA256.Create();
					hash.ComputeHash(fsFile);
					break;
				case "2.16.840.1.101.3.4.2.3":
					hash = SHA512.Create();
					hash.ComputeHash(fsFile);
					break;
				default:
					sbError.AppendLine(Resources.TsDetailsVM_UnsupportedHash);
					break;
			}

			// verify length of source file hash
			if (hash != null && hash.Hash.Length != tsToken.TimeStampInfo.GetMessageImprintDigest().Length)
			{
				// The lengths are compared first, so the byte loop below never reads past the
				// token's imprint. For example, a 32-byte SHA-256 hash against a 20-byte imprint
				// reports a length error and skips the comparison.
				sbError.AppendLine(Resources.TsDetailsVM_HashLengthNotEqual);
			}
			// verify message imprint itself
			else if (hash != null && !CompareTwoHashImprints(hash.Hash, tsToken.TimeStampInfo.GetMessageImprintDigest()))
			{
				sbError.AppendLine(Resources.TsDetailsVM_MessageImprintNonEqual);
			}

			// The stream is needed only for hashing and is released before the signature checks.
			fsFile.Dispose();

			// verify signature and certificate of the time stamp authority
			VerifyTsaSignature(tsToken, sbError);

			if (string.IsNullOrWhiteSpace(sbError.ToString()))
			{
				// Null signals success. VerifyTSResponse tests this with IsNullOrWhiteSpace and
				// skips appending.
				return null;
			}
			else
			{
				return sbError.ToString();
			}
		}

		/// <summary>
		/// verify the token signature with the signer certificate and build its certificate chain
		/// </summary>
		private void VerifyTsaSignature(TimeStampToken tsToken, StringBuilder sbError)
		{
			// The token's embedded certificates are used both to find the signer and as extra
			// chain material.
			IX509Store certStore = tsToken.GetCertificates("Collection");
			ArrayList signerCerts = new ArrayList(certStore.GetMatches(tsToken.SignerID));
			// Without an embedded signer certificate, neither the signature nor the chain can be
			// checked, so both steps are skipped.
			if (signerCerts.Count == 0)
			{
				sbError.AppendLine("Certifikát TSA nebyl v časovém razítku nalezen");
				return;
			}

			// When several certificates match the signer ID, the first one is used.
			Org.BouncyCastle.X509.X509Certificate signerCert = (Org.BouncyCastle.X509.X509Certificate)signerCerts[0];
			try
			{
				// Validate reports a bad signature or certificate mismatch as TspException. That
				// message is recorded and the chain is not built. Other exception types are not
				// caught here.
				tsToken.Validate(signerCert);
			}
			catch (TspException ex)
			{
				sbError.AppendLine(ex.Message);
				return;
			}

			// Every embedded certificate goes into the extra store, so intermediates shipped in
			// the token can complete the chain. The root must still be trusted by the system.
			using (X509Chain chain = new X509Chain())
			{
				foreach (Org.BouncyCastle.X509.X509Certificate cert in new ArrayList(certStore.GetMatches(null)))
				{
					chain.ChainPolicy.ExtraStore.Add(new X509Certificate2(cert.GetEncoded()));
				}
				// The chain is judged at the stamp's generation time, so a TSA certificate that
				// has expired since then can still validate.
				chain.ChainPolicy.VerificationTime = tsToken.TimeStampInfo.GenTime.ToLocalTime();

				// On failure, each chain status line is added as its own error line.
				if (!chain.Build(new X509Certificate2(signerCert.GetEncoded())))
				{
					foreach (X509ChainStatus status in chain.ChainStatus)
					{
						sbError.AppendLine(status.StatusInformation.Trim());
					}
				}
			}
		}

		/// <summary>
		/// compare two byte arrays with hash
		/// </summary>
		/// <param name="hash1">computed hash</param>
		/// <param name="hash2">hash in time stamp token</param>
		/// <returns>true if it is same, see false</returns>
		private bool CompareTwoHashImprints(byte[] hash1, byte[] hash2)
		{
			// Loops over the length of the first array only. VerifyTSToken checks the lengths
			// first, so both arrays are the same length here.
			for (int i = 0; i < hash1.Length; i++)
			{
				if (hash1[i] != hash2[i])
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// save source file if specified in settings
		/// </summary>
		private void SaveSourceFile(FileInfo tsFileInfo, FileInfo sourceFileInfo)
		{
			// This applies only when settings ask for it. The source file is copied into the
			// folder of the saved stamp under its own name, replacing any existing copy; in its
			// own folder it is already there.
			if (Manager.Instance.SettingsManager.Settings.GeneralSettings.SaveAlsoSourceFile)
			{
				// The stamp file has already been written at this point, so a missing source only
				// produces a warning.
				if (!File.Exists(SelectedTimeStamp.SourceFilePath))
				{
					Messages.MsgWarning(Resources.TSDetailsVM_SourceFileWontBeCopied, _mainWinView);
					return;
				}

				// Directory names are compared case-insensitively. When the copy happens, it
				// overwrites a file of the same name in the target folder.
				if (!string.Equals(tsFileInfo.DirectoryName, sourceFileInfo.DirectoryName, StringComparison.OrdinalIgnoreCase))
					File.Copy(SelectedTimeStamp.SourceFilePath, tsFileInfo.DirectoryName + "\\" + sourceFileInfo.Name, true);
			}
		}

		#endregion private methods
	}
}
