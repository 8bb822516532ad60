/*
 * Holds the user's settings and credentials and saves or loads them as XML with XmlSerializer, by
 * default in options.xml in the current directory. The constructor sets the defaults, and a field
 * missing from a loaded file keeps its default, because XmlSerializer creates the object through
 * that constructor before it sets the properties it finds. MainForm shares one instance and saves
 * it after each change.
 */
namespace del.icio.us.net {
    using System.Xml.Serialization;

    /// <summary>
    /// XmlSerializer does not need this attribute; it relies on the public parameterless
    /// constructor and the public read-write properties.
    /// </summary>
    [System.SerializableAttribute()]
    public class Options {
        
        /// <summary>
        /// A relative name, so it resolves against the current working directory.
        /// </summary>
        public static readonly string FileName = "options.xml";
        
        private string bookmarkFolder;
        
        private string userName;

        private string password;

        private string getAllApiUrl;

        private bool hideWindowWhenUpdating;

        private bool closeWindowOnSuccess;
        
        private bool showInTaskbar;

        private bool showBalloonOnFinish;

        /// <summary>
        /// UpdateBookmarks adds the update delay to this value and compares the sum with the
        /// current local time.
        /// </summary>
        private System.DateTime lastUpdate;

        private bool checkForUpdateOnStart;
        
        public bool CheckForUpdateOnStart 
		{
            get 
			{
                return checkForUpdateOnStart;
            }
            set 
			{
                checkForUpdateOnStart = value;
            }
        }
        
        public System.DateTime LastUpdate 
		{
            get 
			{
                return lastUpdate;
            }
            set 
			{
                lastUpdate = value;
            }
        }
        
        public bool ShowBalloonOnFinish 
		{
            get 
			{
                return showBalloonOnFinish;
            }
            set 
			{
                showBalloonOnFinish = value;
            }
        }
			
        public bool ShowInTaskbar 
		{
            get 
			{
                return showInTaskbar;
            }
            set 
			{
                showInTaskbar = value;
            }
        }

        public bool CloseWindowOnSuccess 
		{
            get 
			{
                return closeWindowOnSuccess;
            }
            set 
			{
                closeWindowOnSuccess = value;
            }
        }

        public bool HideWindowWhenUpdating 
		{
            get 
			{
                return hideWindowWhenUpdating;
            }
            set 
			{
                hideWindowWhenUpdating = value;
            }
        }

        public string GetAllApiUrl 
		{
            get 
			{
                return getAllApiUrl;
            }
            set 
			{
                getAllApiUrl = value;
            }
        }

        public string Password 
		{
            get 
			{
                return password;
            }
            set 
			{
                password = value;
            }
        }
        
        public string UserName
		{
            get 
			{
                return userName;
            }
            set 
			{
                userName = value;
            }
        }
        
        public string BookmarkFolder 
		{
            get 
			{
                return bookmarkFolder;
            }
            set 
			{
                bookmarkFolder = value;
            }
        }

		public Options()
		{
			UserName = "";
			Password = "";
			// Default address that returns all of the user's posts as XML for ParseBookmarksFile.
			GetAllApiUrl = "http://del.icio.us/api/posts/all";
			BookmarkFolder = "";
			CloseWindowOnSuccess = false;
			HideWindowWhenUpdating = false;
			ShowInTaskbar = true;
			ShowBalloonOnFinish = false;
			// A last update far in the past lets the first update go ahead at once.
			LastUpdate = new System.DateTime(2000, 1, 1);
			checkForUpdateOnStart = false;
		}

		public static Options Deserialize(string fileName)
		{
			// This instance is replaced by the deserialized one. A missing or malformed file
			// throws instead, and Main handles that as a first run.
			Options options = new Options();
			XmlSerializer xmls = new XmlSerializer(typeof(Options));

			System.IO.TextReader textReader = new System.IO.StreamReader(fileName);
			try
			{
				options = (Options)xmls.Deserialize(textReader);
			}
			finally
			{
				// Closes the reader even when deserialization throws.
				textReader.Close();
			}
			
			return options;

		}

		public static Options Deserialize()
		{
			return Deserialize(FileName);
		}

		/// <summary>
		/// Returns true when saving succeeds; a failure throws rather than returning false.
		/// </summary>
		public bool Serialize()
		{
			return Serialize(FileName);
		}

		public bool Serialize(string fileName)
		{
			bool returnVal = false;
			System.IO.TextWriter textWriter = null;

			try
			{
				XmlSerializer xmls = new XmlSerializer(this.GetType());

				// The file is overwritten each time with the complete current settings.
				textWriter = new System.IO.StreamWriter(fileName);
				xmls.Serialize(textWriter, this);
				textWriter.Close();
				returnVal = true;
			}
			catch(System.Exception e)
			{
				// The writer is still null if the failure came before the file was opened.
				if(textWriter != null)
				{
					textWriter.Close();
				}
				throw e;
			}

			return returnVal;
		}

    }
    
}
