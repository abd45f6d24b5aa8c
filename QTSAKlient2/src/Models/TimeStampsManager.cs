namespace QTSAKlient2.Models
{
	using QTSAKlient2.Communication;
	using QTSAKlient2.Utils;
	using System;
	using System.Collections.ObjectModel;
	using System.Reflection;
	using System.Xml;

	/// <summary>
	/// Class for managing list of time stamps in time stamps history window
	/// </summary>
	public class TimeStampsManager
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public TimeStampsManager()
		{
			this.TimeStamps = new ObservableCollection<TimeStampReqRes>();
		}

		/// <summary>
		/// Observable colection of time stamps request and responses
		/// </summary>
		public ObservableCollection<TimeStampReqRes> TimeStamps { get; set; }

		/// <summary>
		/// Add created time stamp to history of time stamps
		/// </summary>
		/// <param name="timeStamp">time stamp that we want to add to history list</param>
		public void AddTimeStamp(TimeStampReqRes timeStamp)
		{
			try
			{
				// Any exception from Add is only logged, so a caller never learns the stamp was
				// not added; a null timeStamp makes the log call in the catch throw again.
				TimeStamps.Add(timeStamp);

				log.Info("time stamp " + timeStamp.TimeStampFilePath + " added to history list");

			}
			catch (Exception ex)
			{
				log.Error("Cant add time stamp " + timeStamp.TimeStampFilePath + " to history list" + " - " + ex.ToString());
			}
		}

		/// <summary>
		/// Delete selected time stamp from list
		/// </summary>
		/// <param name="timeStamp"> time stamp that we want to delete from history list</param>
		public void DeleteOneTimeStamp(TimeStampReqRes timeStamp)
		{
			// Remove returns false when the item is absent, yet the log line below still reports a
			// deletion.
			this.TimeStamps.Remove(timeStamp);

			// A null timeStamp throws here, since Remove itself accepts null.
			log.Info("Time stamp " + timeStamp.TimeStampFilePath + " was deleted from history list");
		}

		/// <summary>
		/// Serialize time stamps from window TimeStampsHistory to file TimeStampsHistory.xml to UserLocalAppDirectory
		/// </summary>
		public void SerializeTimeStamps()
		{
			try
			{
				// Nothing is written when the collection is null, so an older history file stays
				// untouched.
				if (TimeStamps != null)
				{
					log.Info("Start serializing time stamps history");

					XmlDocument xmlDoc = new XmlDocument();
					// The declaration must be appended before the root element, because an
					// XmlDocument allows only one root element.
					xmlDoc.AppendChild(xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null));
					XmlNode timeStampsNode = xmlDoc.CreateElement("TimeStamps");

					foreach (TimeStampReqRes timeStamp in TimeStamps)
					{

						XmlNode timeStampNode = xmlDoc.CreateElement("TimeStamp");
						XmlNode sourceFilePath = xmlDoc.CreateElement("SourceFilePath");
						sourceFilePath.InnerText = timeStamp.SourceFilePath;
						timeStampNode.AppendChild(sourceFilePath);
						XmlNode genTime = xmlDoc.CreateElement("GenTime");
						genTime.InnerText = timeStamp.GenTime;
						timeStampNode.AppendChild(genTime);
						XmlNode timeStampFilePath = xmlDoc.CreateElement("TimeStampFilePath");
						timeStampFilePath.InnerText = timeStamp.TimeStampFilePath;
						timeStampNode.AppendChild(timeStampFilePath);
						XmlNode timeStampFileName = xmlDoc.CreateElement("TimeStampFileName");
						timeStampFileName.InnerText = timeStamp.TimeStampFileName;
						timeStampNode.AppendChild(timeStampFileName);
						XmlNode timeStampFileType = xmlDoc.CreateElement("TimeStampFileType");
						timeStampFileType.InnerText = timeStamp.TimeStampFileType;
						timeStampNode.AppendChild(timeStampFileType);
						XmlNode timeStampRequest = xmlDoc.CreateElement("TimeStampRequest");
						// A missing request is saved as an empty element, not skipped, so every
						// TimeStamp node has the same child elements.
						if (timeStamp.TimeStampRequest != null)
						{
							// Raw bytes cannot be stored as XML text, so they are saved as Base64.
							timeStampRequest.InnerText = System.Convert.ToBase64String(timeStamp.TimeStampRequest);
						}
						timeStampNode.AppendChild(timeStampRequest);
						XmlNode timeStampResponse = xmlDoc.CreateElement("TimeStampResponse");
						if (timeStamp.TimeStampResponse != null)
						{
							timeStampResponse.InnerText = System.Convert.ToBase64String(timeStamp.TimeStampResponse);
						}
						timeStampNode.AppendChild(timeStampResponse);
						XmlNode timeStampType = xmlDoc.CreateElement("TsType");
						timeStampType.InnerText = timeStamp.TsType;
						timeStampNode.AppendChild(timeStampType);

						timeStampsNode.AppendChild(timeStampNode);

					}
					// The root is attached only after all children are built; an empty collection
					// still gives an empty TimeStamps element.
					xmlDoc.AppendChild(timeStampsNode);

					// Saving overwrites the whole file each time, so the history on disk always
					// matches the current list.
					xmlDoc.Save(SystemUtils.UserLocalAppDirectory + "\\TimeStampsHistory.xml");

					log.Info("Time stamp history successfully serialized");
				}
			}
			catch (Exception ex)
			{
				// Failures are only logged, so a caller cannot tell that the history was not
				// saved.
				log.Error("Error while serializing time stamps list - " + ex.ToString());
			}

		}

		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}

}
