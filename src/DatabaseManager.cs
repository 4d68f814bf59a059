using UnityEngine;
using UnityEngine.Events;
using System;
using System.IO;
using SqlCipher4Unity3D;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine.UI;



public class DatabaseManager : MonoBehaviour
{
    /// <summary>
    /// Any bump makes every existing store fail the version check, which deletes local files other
    /// than settings.
    /// </summary>
    [Tooltip("N.B.: Every time you modify the database schema (e.g., add/remove/change tables or columns), you must increment the db version. This ensures the database is recreated with the correct structure.")]
    public string dbVersion = "0.0.1";

    private static DatabaseManager me;

    public string fakeVbookVersion = "0.1";

    private static SQLiteConnection connection; // Connessione al database

    public UnityEvent methodsToCallOnCreateDb;
    public UnityEvent methodsToCallOnAppQuit;
    public bool testFakeVbookVersion = false;

    public FileManagersDataSO fileManagersDataSO;
    public APIDataSO apiDataSO;
    public UIAppearanceDataSO uIAppearanceDataSO;
    public SettingsSO settingsSO;
    [SerializeField] TMP_Text logBrowserText;
    [SerializeField] TMP_Text logSceneText;
    [SerializeField] GameObject blockWhileDeletingInvalidDbPanel;
    [SerializeField] TMP_Text panelDeletationDbText;
    [SerializeField] Button closePanelDeletationDBButton;
    [SerializeField] GameObject loadingAnimatedForDeletetionDB;

    SceneManager sceneManager;

    private static string dbPath;

    /// <summary>
    /// This is set true when an existing store was rejected. It only changes the wording of the
    /// not-logged-in message.
    /// </summary>
    bool isFakeDeviceIdOrInvalidDb = false; // se il device ID è falso allora il db non è allineato con l'utente corrente. E' di un altro dispositivo. Da eliminare e ricreare

    List<string> filesAndDirToExcludeFromDeleteForDb; // salviamo i nomi dei file e dir da non cancellare per il db

    void Awake()
    {
        me = this;

        // The path is fixed once in Awake. All static members depend on it and on me, so this
        // component has to awaken before any database call.
        dbPath = Path.Combine(Application.persistentDataPath, fileManagersDataSO.databaseName);

        sceneManager = GetComponent<SceneManager>();
    }

    void Start()
    {
        filesAndDirToExcludeFromDeleteForDb = new List<string>();

        // Settings files survive every store wipe; they make up the base exclusion list.
        filesAndDirToExcludeFromDeleteForDb.Add(settingsSO.settingsFileNamePC);
        filesAndDirToExcludeFromDeleteForDb.Add(settingsSO.settingsFileNameVr);
        filesAndDirToExcludeFromDeleteForDb.Add(settingsSO.settingsFileNameMobile);

        // The cleanup panel, its close button and its loading animation start hidden or disabled.
        // Only an invalid store turns them on.
        if (blockWhileDeletingInvalidDbPanel.activeSelf)
        {
            blockWhileDeletingInvalidDbPanel.SetActive(false);
        }

        if (closePanelDeletationDBButton.interactable)
        {
            closePanelDeletationDBButton.interactable = false;
        }

        if (loadingAnimatedForDeletetionDB.activeSelf)
        {
            loadingAnimatedForDeletetionDB.SetActive(false);
        }

        // The encrypted key is set up in Start, so database opens must come after this point.
        KeyManager.SetDBEncryptedKey();
    }

    /// <summary>
    /// opena la connesione al db
    /// </summary>
    private static void OpenDatabaseConnection()
    {
        if (connection == null)
        {
            connection = new SQLiteConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create, false);

            // Decifra il database SOLO DOPO averlo aperto
            string dbKey = KeyManager.GetDBDecryptedKey();
            connection.Execute("PRAGMA key = '" + (dbKey ?? string.Empty).Replace("'", "''") + "';");

            MyDebug.Log("Connessione al database aperta.");
        }
    }

    /// <summary>
    /// apre la connessione al db se non aperta e poi controlla che sia scrivibile nel db.
    /// </summary>
    /// <returns>true se il db non è scrivibile o non è un db valido</returns>
    private static bool IsDBReadOnly()
    {
        try
        {
            // apriamo la connessione a sqlite
            if (connection == null)
            {
                OpenDatabaseConnection(); // Apri la connessione se non è già aperta
            }

            // Tentiamo di scrivere solo per verificare se non è readonly
            connection.Execute("CREATE TABLE IF NOT EXISTS TestReadOnly (Id INTEGER PRIMARY KEY, Dummy TEXT)");
            connection.Execute("INSERT OR REPLACE INTO TestReadOnly (Id, Dummy) VALUES (1, 'Test')");
            connection.Execute("DELETE FROM TestReadOnly WHERE Id = 1");

            return false; // Scrittura riuscita
        }
        catch (Exception ex)
        {
            MyDebug.LogWarning("Errore di scrittura, database readonly o non è un db: " + ex.Message);
            return true;
        }
    }

    /// <summary>
    ///  crea il db se necessario e restutuisce anche true se il db è valido (del device e della versione)
    /// </summary>
    public static bool CheckAndCreateDatabaseIfNeeded()
    {
        string logBrowserScene = string.Empty;
        string panelError = string.Empty;

        if (File.Exists(dbPath))
        {
            OpenDatabaseConnection();

            // A store is kept only if both hold: its user row carries this device's identifier,
            // and its recorded schema version equals dbVersion. Either mismatch sends it through
            // the wipe and rebuild below.
            if (IsDeviceIdCorrectAndValidDb() && IsDatabaseVersionValid())
            {
                me.isFakeDeviceIdOrInvalidDb = false;

                return true;
            }
            else
            {
                logBrowserScene = "Invalid or incompatible book storage format. A new version will be created.";
                panelError = "Invalid or incompatible book storage format.\nA new version will be created.\nCleaning in progress... Please do not close the app.";

                // blocca la chiusura del pannello
                if (me.closePanelDeletationDBButton.interactable)
                {
                    me.closePanelDeletationDBButton.interactable = false;
                }

                if (!me.panelDeletationDbText.text.Equals(panelError))
                {
                    me.panelDeletationDbText.text = panelError;
                }

                if (!me.blockWhileDeletingInvalidDbPanel.activeSelf)
                {
                    me.blockWhileDeletingInvalidDbPanel.SetActive(true);
                }

                // aggiunge l'animzione di loading
                if (!me.loadingAnimatedForDeletetionDB.activeSelf)
                {
                    me.loadingAnimatedForDeletetionDB.SetActive(true);
                }

                // The connection must be closed and released before deletion. Otherwise the open
                // file handle on the database can stop it from being removed.
                CloseConnection(); // Chiude la connessione attuale prima di cancellare il file

                // This flag is read on the recursive pass so the not-logged-in message says the
                // old store was deleted, rather than saying none was found.
                me.isFakeDeviceIdOrInvalidDb = true;

                UnityLogger.LogWithTimer(me.logBrowserText, logBrowserScene, me.uIAppearanceDataSO.errorLogTextColor);
                UnityLogger.LogWithTimer(me.logSceneText, logBrowserScene, me.uIAppearanceDataSO.errorLogTextColor);

                string pathToDeleteAndRecreate = Application.persistentDataPath;
                // Only the last path segment is kept, because the exclusion list holds bare file
                // and folder names, not full paths.
                string extractedScenesPath = Path.GetFileName(me.sceneManager.extractedFolderPath);

                if (!string.IsNullOrEmpty(extractedScenesPath))
                {
                    if (!me.filesAndDirToExcludeFromDeleteForDb.Contains(extractedScenesPath))
                    {
                        me.filesAndDirToExcludeFromDeleteForDb.Add(extractedScenesPath);
                    }
                }

                // The deletion runs on a worker task but Wait() blocks the calling thread until it
                // ends. The recursive call below must not run while files are still being removed.
                Task.Run(async () =>
                {
                    List<string> filesAndDirToExcludeFromDelete = me.filesAndDirToExcludeFromDeleteForDb.Count > 0 ? me.filesAndDirToExcludeFromDeleteForDb : null;

                    // Everything under the persistent data path is removed except the names in the
                    // exclusion list: the three settings files and the extracted scenes folder.
                    // The list is passed as null when it is empty.
                    await FileUtilities.WaitUntilFileOrDirectoryIsDeletedWithExclusion(pathToDeleteAndRecreate, 10, 50, filesAndDirToExcludeFromDelete);

                    MyDebug.Log("File o directory cancellati dal persistendatapath");

                }).Wait();

                if (!Directory.Exists(pathToDeleteAndRecreate))
                {
                    // Se la directory non esiste, la crea
                    Directory.CreateDirectory(pathToDeleteAndRecreate);
                }

                // The scenes folder is excluded for this cleanup only. It is taken out again so
                // the list goes back to holding just the settings file names.
                if (me.filesAndDirToExcludeFromDeleteForDb.Contains(extractedScenesPath))
                {
                    me.filesAndDirToExcludeFromDeleteForDb.Remove(extractedScenesPath);
                }
            }


            // Gestione dei messaggi di log e dell'interfaccia
            if (GenericUtilities.isLoggedIn)
            {
                panelError = "Invalid or incompatible book storage format deleted.\nA new version will be created.\n\nCleaning complete!";
            }
            else
            {
                panelError = "Invalid or incompatible book storage format deleted.\nLog in to recreate it.\n\nCleaning complete!";
            }

            me.panelDeletationDbText.text = panelError;

            // permetti la chiusura del pannello
            me.closePanelDeletationDBButton.interactable = true;

            // fermiamo l'animazione di loading
            me.loadingAnimatedForDeletetionDB.SetActive(false);

            // After cleanup the method calls itself. The database file is gone by now, so the
            // second pass skips this branch and either creates a fresh store (logged in) or
            // returns false (not logged in). If the deletion left the file in place, false is
            // returned and the next check tries the cleanup again.
            return !File.Exists(dbPath) && CheckAndCreateDatabaseIfNeeded();
        }

       

        // With no login there is no user id to write into the user row, so no store is created and
        // the method returns false.
        if (!GenericUtilities.isLoggedIn)
        {
            if (!me.isFakeDeviceIdOrInvalidDb)
            {
                logBrowserScene = "No book storage detected: Log in to create a new one.";
                MyDebug.LogWarning(logBrowserScene);
                UnityLogger.LogWithTimer(me.logBrowserText, logBrowserScene, me.uIAppearanceDataSO.warningLogTextColor);
                UnityLogger.LogWithTimer(me.logSceneText, logBrowserScene, me.uIAppearanceDataSO.warningLogTextColor);
            }
            else
            {
                logBrowserScene = "Invalid or incompatible book storage format deleted. Log in to recreate it.";
                MyDebug.LogWarning(logBrowserScene);
                UnityLogger.LogWithTimer(me.logBrowserText, logBrowserScene, me.uIAppearanceDataSO.errorLogTextColor);
                UnityLogger.LogWithTimer(me.logSceneText, logBrowserScene, me.uIAppearanceDataSO.errorLogTextColor);
            }

            return false;
        }

        // CreateDatabase opens its own connection. Closing here makes sure the one reopened
        // afterwards is a new connection on the newly created file.
        if (connection != null)
            CloseConnection(); // Chiudi la connessione precedente se aperta

        MyDebug.Log("Creazione database criptato...");

        CreateDatabase();

        // Riapri la connessione dopo la creazione
        OpenDatabaseConnection();

        return true;
    }

    /// <summary>
    /// Controllo robusto che verifica se il device ID sia corretto 
    /// e che il database appartenga al dispositivo corrente.
    /// </summary>
    /// <returns>True se il database è valido e il device ID è corretto, false altrimenti.</returns>
    public static bool IsDeviceIdCorrectAndValidDb()
    {
        // Controlla se il database è in sola lettura
        if (IsDBReadOnly())
        {
            CloseConnection();
        }

        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Recupera il record utente dalla tabella UserInDB
            var dbUser = connection.Table<UserInDB>().FirstOrDefault();

            // Verifica se il record utente esiste e confronta il DeviceId
            return dbUser != null && dbUser.DeviceId == GetDeviceIdForDatabase();
        }
        catch (Exception)
        {
            return false; // Ritorna false in caso di errore
        }
    }

    /// <summary>
    /// versione del db
    /// </summary>
    private static bool IsDatabaseVersionValid()
    {
        // Controlla se il database è in sola lettura
        if (IsDBReadOnly())
        {
            CloseConnection();
        }

        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // The version is read from the first user row. No row yields null, which is handled as
            // an incomplete store.
            string dbVersion = connection.Table<UserInDB>()
                .Select(u => u.DbVersion)
                .FirstOrDefault();

            if (dbVersion == null)
            {
                MyDebug.LogWarning("Database non valido: la versione non è stata trovata.");
                return false; // Database incompleto
            }

            // The comparison is exact string equality, so "0.0.1" and "0.0.01" count as different
            // versions and trigger a rebuild.
            if (dbVersion != me.dbVersion)
            {
                MyDebug.LogWarning($"Database obsoleto (versione {dbVersion}), serve la versione {me.dbVersion}. Ricreo il DB.");
                return false; // Database obsoleto
            }

            return true;
        }
        catch (Exception ex)
        {
            // A missing table or column throws here. That case is treated as an old schema and the
            // store is recreated.
            MyDebug.LogWarning($"Errore durante il controllo della versione del database. Assumo che il database non ha la tabella da cui leggere la versione o non ha il campo della versione del db. Dettagli: {ex.Message}");
            return false;
        }
    }


    /// <summary>
    /// Crea il databse alla prima installazione sul device o se non esiste e non è supporta, quindi poi chiama la creazione delle tuabelle
    /// </summary>
    private static void CreateDatabase()
    {
        OpenDatabaseConnection();

        // crea le tabelle

        connection.CreateTable<UserInDB>();
        connection.CreateTable<VbookInDB>();
        connection.CreateTable<TempVbookInDB>();

        // Creazione del primo utente
        UserInDB newUser = new UserInDB
        {
            Id = me.apiDataSO.loginDataSO.loginData.userId,
            DeviceId = DatabaseManager.GetDeviceIdForDatabase(),
            DbVersion = me.dbVersion
        };

        connection.Insert(newUser);
        MyDebug.Log("Tabella UserInDB creata e primo utente inserito.");

        // chiama i metodi messi tramite unity event
        me.methodsToCallOnCreateDb?.Invoke();
    }

    /// <summary>
    /// user
    /// </summary>
    public static void InsertUser(int userId, string deviceId)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Inserisce i dati nella tabella UserInDB
            var newUser = new UserInDB
            {
                Id = userId,      // Assegna l'ID
                DeviceId = deviceId     // Assegna il DeviceID
            };

            connection.Insert(newUser); // Esegue l'inserimento nel database
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o inserimento)
            MyDebug.LogWarning($"Errore nell'inserimento del dato nel database.");
        }
    }

    /// <summary>
    /// Aggiorna l'ID utente nel database
    /// </summary>
    /// <param name="userID">l'ID utente da impostare</param>
    public static void UpdateUserId(int userID)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Trova l'utente da aggiornare: the store holds one user row, whatever its id
            var userToUpdate = connection.Table<UserInDB>().FirstOrDefault();

            if (userToUpdate != null)
            {
                // Aggiorna l'ID: the id is the row's key, so the row is found by its old id
                connection.Execute("UPDATE UserInDB SET Id = ?1 WHERE Id = ?2", userID, userToUpdate.Id);

                MyDebug.Log($"updated USER id in db {userID}");
            }
            else
            {
                MyDebug.LogWarning($"Nessun utente trovato con ID: {userID}");
            }
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o aggiornamento)
            MyDebug.LogWarning("Errore nell'aggiornamento dell'ID utente nel database.");
        }
    }

    /// <summary>
    /// Restituisce l'ID dell'utente corrente
    /// </summary>
    /// <returns>ID dell'utente corrente</returns>
    public static int GetUserId()
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Recupera l'utente dalla prima riga della tabella UserInDB
            var userInDB = connection.Table<UserInDB>().FirstOrDefault();
            // -1 means either no user row or a read error.
            return userInDB != null ? userInDB.Id : -1;
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione)
            MyDebug.LogWarning("Errore nel recupero dell'ID utente dal database.");
            return -1;
        }
    }

    /// <summary>
    /// Restituisce l'utente corrente
    /// </summary>
    /// <returns>Utente corrente</returns>
    public static UserInDB GetUser()
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Recupera l'utente dalla prima riga della tabella UserInDB
            return connection.Table<UserInDB>().FirstOrDefault();
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione)
            MyDebug.LogWarning("Errore nel recupero dell'utente dal database.");
            return null;
        }
    }

    /// <summary>
    /// vbook
    /// </summary>

    public static void InsertVBook(int vBookId, int jsonId, string title, string filename, string size, string author, string version, uint crc32, long fileSize, long timestamp, bool isValid, int sceneNumber)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Test mode replaces the real version with fakeVbookVersion before the row is written.
            // Version checks elsewhere then see the fake value.
            if (me.testFakeVbookVersion)
            {
                version = me.fakeVbookVersion;
            }

            var newVBook = new VbookInDB
            {
                Id = vBookId,
                ProjectId = jsonId,
                Title = title,
                Filename = filename,
                Size = size,
                Author = author,
                Version = version,
                CRC32 = crc32,
                FileSize = fileSize,
                TimeStamp = timestamp,
                IsValid = isValid,
                SavedSceneNumber = sceneNumber
            };

            // Insert does not replace an existing row. A duplicate key fails, is caught, and only
            // a warning is logged.
            connection.Insert(newVBook); // Esegue l'inserimento nel database

            MyDebug.Log($"inserted in db vbook {title}");
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o inserimento)
            MyDebug.LogWarning($"Errore nell'inserimento del VBook nel database.");
        }
    }

    /// <summary>
    /// insert i dati di segno per il VBook temporaneo
    /// </summary>
    public static void InsertTempVBook(int vBookId, int projectId, string tempVbookVersion, string tempDirectoryPath, long timeStamp)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            if (me.testFakeVbookVersion)
            {
                tempVbookVersion = me.fakeVbookVersion;
            }

            var newTempVBook = new TempVbookInDB
            {
                Id = vBookId,
                ProjectId = projectId,
                TempDataVersion = tempVbookVersion,
                TempDirectoryPath = tempDirectoryPath,
                TimeStamp = timeStamp
            };

            // Same rule as for books: a duplicate id is caught and only logged.
            connection.Insert(newTempVBook); // Esegue l'inserimento nel database

            MyDebug.Log($"inserted in db TEMPvbook id: {vBookId} version: {tempVbookVersion}");
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o inserimento)
            MyDebug.LogWarning($"Errore nell'inserimento del TempVBook nel database.");
        }
    }

    /// <summary>
    /// Restituisce l'oggetto VBook corrispondente all'ID specificato
    /// </summary>
    /// <param name="vBookId">ID del VBook da cercare</param>
    /// <returns>Oggetto VBook corrispondente all'ID, oppure null se non trovato</returns>
    public static VbookInDB GetVBookById(int vBookId)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Recupera il VBook con l'ID specificato
            var vbook = connection.Table<VbookInDB>().FirstOrDefault(v => v.Id == vBookId);

            return vbook; // Restituisce il VBook trovato, o null se non c'è
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o query)
            MyDebug.LogWarning($"Errore nel recupero del VBook dal database.");
            return null;
        }
    }

    /// <summary>
    /// Restituisce l'oggetto TempVbookInDB corrispondente all'ID specificato
    /// </summary>
    /// <param name="vBookId">ID del TempVbook da cercare</param>
    /// <returns>Oggetto TempVbookInDB corrispondente all'ID, oppure null se non trovato</returns>
    public static TempVbookInDB GetTempVBookById(int vBookId)
    {
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            var tempVbook = connection.Table<TempVbookInDB>().FirstOrDefault(v => v.Id == vBookId);
            return tempVbook;
        }
        catch (Exception)
        {
            MyDebug.LogWarning($"Errore nel recupero del TempVBook dal database.");
            return null;
        }
    }


    /// <summary>
    /// Restituisce l'oggetto TempVbookInDB corrispondente al percorso assoluto
    /// </summary>
    /// <param name="tempDirectoryPath">percorso assoluto del vbook temporaneo</param>
    public static TempVbookInDB GetTempVBookByTempDirectoryPath(string tempDirectoryPath)
    {
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // The match is on the exact path string, so paths that differ only in separators or
            // case do not match.
            var tempVbook = connection.Table<TempVbookInDB>().FirstOrDefault(v => v.TempDirectoryPath == tempDirectoryPath);
            return tempVbook;
        }
        catch (Exception)
        {
            MyDebug.LogWarning($"Errore nel recupero del TempVBook dal database.");
            return null;
        }
    }

    /// <summary>
    /// Verifica se un file è già presente nel database di VBook.
    /// </summary>
    /// <param name="filename">Nome del file da verificare</param>
    /// <returns>True se il file è presente nel database, altrimenti False</returns>
    public static bool FileNameExistsInDB(string filename)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Cerca il file nel database
            var vbook = connection.Table<VbookInDB>().FirstOrDefault(v => v.Filename == filename);

            return vbook!=null; // Restituisce true se il file esiste, altrimenti false
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o query)
            MyDebug.LogWarning($"Errore nel controllo dell'esistenza del file nel database.");
            return false;
        }
    }

    /// <summary>
    ///  restituisce il numero totale di elementi della tabella VbookInDB
    /// </summary>
    public static int GetTotalBooksCount()
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Conta tutti i VBook della tabella
            int totalVBooks = connection.Table<VbookInDB>().Count();

            return totalVBooks; // Restituisce il numero totale di VBook
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o query)
            MyDebug.LogWarning($"Errore nel recupero del conteggio totale dei VBook nel database.");
            // Returns 0 on error, so an error and an empty table look the same to callers.
            return 0;
        }
    }

    /// <summary>
    /// restituisce una lista ordinata per titlo dei vbook salvati presenti 
    /// </summary>
    /// <param name="limit">limit elementi ritornati</param>
    /// <param name="page">parti con el pagina 0, se è al terzo elemento bisogna aggiungere 3. escluso gli elementi precedenti</param>
    public static List<VbookInDB> GetVBooksOrdered(int limit, int page)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Pages start at 0. Example: limit 10, page 2 gives skip 20, so rows 21 to 30 in title
            // order are returned. A negative product is clamped to 0.
            int skip = page * limit;

            if (skip < 0)
            {
                skip = 0;
            }

            // Recupera tutti i VBook ordinati per titolo con skip e limit
            List<VbookInDB> listofVbooks = connection.Table<VbookInDB>()
                                                .OrderBy(v => v.Title)
                                                .Skip(skip) // Salta i primi "n" record
                                                .Take(limit) // Prendi i prossimi "limit" record
                                                .ToList();

            return listofVbooks; // Restituisce la lista di VBook ordinati
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o query)
            MyDebug.LogWarning($"Errore nel recupero dei VBook ordinati.");
            // Errors yield an empty list, never null, so callers can iterate the result without a
            // check.
            return new List<VbookInDB>(); // Restituisce una lista vuota in caso di errore
        }
    }


    /// <summary>
    /// Aggiorna un VBook esistente nel database
    /// </summary>
    /// <param name="vBookId">ID del VBook da aggiornare</param>
    /// <param name="jsonId">Nuovo ID del progetto</param>
    /// <param name="title">Nuovo titolo</param>
    /// <param name="filename">Nuovo nome file</param>
    /// <param name="size">Nuova dimensione formattata</param>
    /// <param name="author">Nuovo autore</param>
    /// <param name="version">Nuova versione</param>
    /// <param name="crc32">Nuovo CRC32</param>
    /// <param name="fileSize">Nuova dimensione in byte</param>
    /// <param name="timestamp">Nuovo timestamp</param>
    /// <param name="isValid">Nuovo stato di validità</param>
    /// <param name="sceneNumber">Nuovo numero di scena salvato</param>
    public static void UpdateVBook(int vBookId, int jsonId, string title, string filename, string size, string author, string version, uint crc32, long fileSize, long timestamp, bool isValid, int sceneNumber)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Trova il VBook da aggiornare
            var vBookToUpdate = connection.Table<VbookInDB>().FirstOrDefault(v => v.Id == vBookId);

            // A missing id is a silent no-op; only errors are logged.
            if (vBookToUpdate != null)
            {
                if (me.testFakeVbookVersion)
                {
                    version = me.fakeVbookVersion;
                }

                // Aggiorna i dati
                vBookToUpdate.ProjectId = jsonId;
                vBookToUpdate.Title = title;
                vBookToUpdate.Filename = filename;
                vBookToUpdate.Size = size;
                vBookToUpdate.Author = author;
                vBookToUpdate.Version = version;
                vBookToUpdate.CRC32 = crc32;
                vBookToUpdate.FileSize = fileSize;
                vBookToUpdate.TimeStamp = timestamp;
                vBookToUpdate.IsValid = isValid;
                vBookToUpdate.SavedSceneNumber = sceneNumber;

                // Esegui l'aggiornamento nel database
                connection.Update(vBookToUpdate);

                MyDebug.Log($"updated vbook in db {title}");
            }
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o aggiornamento)
            MyDebug.LogWarning($"Errore durante l'aggiornamento del VBook nel db.");
        }
    }

    /// <summary>
    /// Aggiorna un TempVbook esistente nel database
    /// </summary>
    /// <param name="vBookId">ID del VBook da aggiornare</param>
    /// <param name="tempVbookVersion">nuova versione</param>
    public static void UpdateTempVBook(int vBookId, int projectId, string tempVbookVersion, string tempDirectoryPath, long timeStamp)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Trova il VBook da aggiornare
            var tempVBookToUpdate = connection.Table<TempVbookInDB>().FirstOrDefault(v => v.Id == vBookId);

            // A missing id is a silent no-op here as well.
            if (tempVBookToUpdate != null)
            {
                if (me.testFakeVbookVersion)
                {
                    tempVbookVersion = me.fakeVbookVersion;
                }

                // Aggiorna i dati
                tempVBookToUpdate.ProjectId = projectId;
                tempVBookToUpdate.TempDataVersion = tempVbookVersion;
                tempVBookToUpdate.TempDirectoryPath = tempDirectoryPath;
                tempVBookToUpdate.TimeStamp = timeStamp;

                // Esegui l'aggiornamento nel database
                connection.Update(tempVBookToUpdate);

                MyDebug.Log($"updated TEMP vbook in db with id {vBookId} version: {tempVbookVersion}");
            }
        }
        catch (Exception)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o aggiornamento)
            MyDebug.LogWarning($"Errore durante l'aggiornamento del TempVBook nel db.");
        }
    }

    /// <summary>
    /// aggiorna un campo del vbook
    /// </summary>
    /////////// PER USARE QUESTO METODO DEVI CONOSCERE IL TIPO ESATTO DEL CAMPO DELL'attributo
    public static void UpdateVBookField<T>(int vBookId, string fieldName, T newValue)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Trova il VBook da aggiornare
            var vBookToUpdate = connection.Table<VbookInDB>().FirstOrDefault(v => v.Id == vBookId);

            if (vBookToUpdate == null)
            {
                MyDebug.LogWarning($"No VBook found with ID {vBookId}");
                return;
            }

            // Ottieni il campo utilizzando il nome
            var property = typeof(VbookInDB).GetProperty(fieldName);

            // Unknown or read-only property names are rejected before any write, so no row is
            // updated.
            if (property == null || !property.CanWrite)
            {
                MyDebug.LogWarning($"Invalid field: {fieldName}");
                return;
            }

            // Imposta il nuovo valore
            property.SetValue(vBookToUpdate, newValue);

            // Esegui l'aggiornamento nel database
            connection.Update(vBookToUpdate);

            MyDebug.Log($"Updated {fieldName} for VBook ID {vBookId} to {newValue}");
        }
        catch (Exception)
        {
            // Gestisci eventuali errori
            MyDebug.LogWarning($"Errore durante l'aggiornamento del campo del VBook nel db.");
        }
    }

    /// <summary>
    /// aggiorna un campo del TempVbook
    /// </summary>
    /////////// PER USARE QUESTO METODO DEVI CONOSCERE IL TIPO ESATTO DEL CAMPO DELL'attributo
    public static void UpdateTempVBookField<T>(int vBookId, string fieldName, T newValue)
    {
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // When the fake version test mode is on, a change to the field named "Version" is
            // replaced by the fake version. T must be string for this cast to succeed; otherwise
            // the exception is caught and logged.
            if (me.testFakeVbookVersion && fieldName.Equals("Version"))
            {
                newValue = (T)(object)me.fakeVbookVersion;
            }

            // Trova il VBook da aggiornare
            var vBookToUpdate = connection.Table<TempVbookInDB>().FirstOrDefault(v => v.Id == vBookId);

            if (vBookToUpdate == null)
            {
                MyDebug.LogWarning($"No Temp VBook found with ID {vBookId}");
                return;
            }

            // Ottieni il campo utilizzando il nome
            var property = typeof(TempVbookInDB).GetProperty(fieldName);

            if (property == null || !property.CanWrite)
            {
                MyDebug.LogWarning($"Temp vbook Invalid field: {fieldName}");
                return;
            }

            // Imposta il nuovo valore
            property.SetValue(vBookToUpdate, newValue);

            // Esegui l'aggiornamento nel database
            connection.Update(vBookToUpdate);

            MyDebug.Log($"Updated {fieldName}  for TempVBook ID {vBookId} to {newValue}");

        }
        catch (Exception ex)
        {
            // Log dell'errore
            MyDebug.LogWarning($"Error updating TempVBook with ID {vBookId}: {ex.Message}");
        }
    }


    /// <summary>
    ///  controlla che un campo specifico del vbook corrisponda al parametro passato
    /// </summary>
    public static bool DoesVBookFieldMatch<T>(int vBookId, string fieldName, T value)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Trova il VBook da verificare
            var vBookToCheck = connection.Table<VbookInDB>().FirstOrDefault(v => v.Id == vBookId);

            if (vBookToCheck == null)
            {
                return false; // Se non esiste il VBook, non può avere un campo corrispondente
            }

            // Ottieni il campo utilizzando il nome
            var property = typeof(VbookInDB).GetProperty(fieldName);

            if (property == null || !property.CanRead)
            {
                return false; // Se il campo non esiste o non è leggibile, ritorna false
            }

            // Ottieni il valore del campo
            var fieldValue = property.GetValue(vBookToCheck);

            // Confronta il valore del campo con quello passato
            return EqualityComparer<T>.Default.Equals((T)fieldValue, value);
        }
        catch (Exception ex)
        {
            // Gestisci eventuali errori
            MyDebug.LogWarning($"Error checking field match for VBook with ID {vBookId}: {ex.Message}");
            return false; // Restituisce false in caso di errore
        }
    }

    /// <summary>
    /// controlla che un campo specifico del vbooktemporaneo corrisponda al parametro passato
    /// </summary>
    public static bool DoesTempVBookFieldMatch<T>(int vBookId, string fieldName, T value)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Trova il Temp VBook da verificare
            var vBookToCheck = connection.Table<TempVbookInDB>().FirstOrDefault(v => v.Id == vBookId);

            if (vBookToCheck == null)
            {
                return false; // Se non esiste il VBook, non può avere un campo corrispondente
            }

            // Ottieni il campo utilizzando il nome
            var property = typeof(TempVbookInDB).GetProperty(fieldName);

            if (property == null || !property.CanRead)
            {
                return false; // Se il campo non esiste o non è leggibile, ritorna false
            }

            // Ottieni il valore del campo
            var fieldValue = property.GetValue(vBookToCheck);

            // Confronta il valore del campo con quello passato
            return EqualityComparer<T>.Default.Equals((T)fieldValue, value);
        }
        catch (Exception ex)
        {
            // Gestisci eventuali errori
            MyDebug.LogError($"Error checking field match for TempVBook with ID {vBookId}: {ex.Message}");
            return false; // Restituisce false in caso di errore
        }
    }



    /// <summary>
    /// Cancella un VBook dal database
    /// </summary>
    /// <param name="vBookId">ID del VBook da cancellare</param>
    public static void DeleteVBook(int vBookId)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Trova il VBook da eliminare
            var vBookToDelete = connection.Table<VbookInDB>().FirstOrDefault(v => v.Id == vBookId);

            // Deleting an id that is not there is logged and is not an error.
            if (vBookToDelete != null)
            {
                // Cancella il VBook dal database
                connection.Delete(vBookToDelete);

                MyDebug.Log($"VBook con ID {vBookId} è stato cancellato.");
            }
            else
            {
                MyDebug.Log($"Nessun VBook trovato con ID {vBookId}.");
            }
        }
        catch (Exception ex)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o eliminazione)
            MyDebug.LogWarning($"Errore durante l'eliminazione del VBook con ID {vBookId}: {ex.Message}");
        }
    }

    /// <summary>
    /// cancella dal database un vbook TEMPORANEO
    /// </summary>
    public static void DeleteTempVBook(int vBookId)
    {
        // Assicurati che la connessione sia aperta
        if (connection == null)
        {
            OpenDatabaseConnection();
        }

        try
        {
            // Trova il VBook da eliminare
            var vBookToDelete = connection.Table<TempVbookInDB>().FirstOrDefault(v => v.Id == vBookId);

            if (vBookToDelete != null)
            {
                // Cancella il VBook dal database
                connection.Delete(vBookToDelete);

                MyDebug.Log($"TempVBook con ID {vBookId} è stato cancellato.");
            }
            else
            {
                MyDebug.Log($"Nessun TempVBook trovato con ID {vBookId}.");
            }
        }
        catch (Exception ex)
        {
            // Gestisci eventuali errori (ad esempio, problemi di connessione o eliminazione)
            MyDebug.LogWarning($"Errore durante l'eliminazione del TempVBook con ID {vBookId}: {ex.Message}");
        }
    }

    /// <summary>
    /// Recupera un campo dell'oggetto VBook con il campo selezionato 
    /// </summary>
    /// <typeparam name="T">Il tipo del campo da restituire</typeparam>
    /// <param name="vBookId">L'ID del VBook da cercare</param>
    /// <param name="fieldSelector">L'espressione Lambda che seleziona il campo da restituire</param>
    /// <returns>Il valore del campo selezionato del VBook con l'ID specificato, o il valore predefinito se non trovato</returns>
    public static async Task<T> GetVBookFieldByIdAsync<T>(int vBookId, Expression<Func<VbookInDB, T>> fieldSelector)
    {
        try
        {
            // Esegui l'operazione in un thread separato
            return await Task.Run(() =>
            {
                if (connection == null)
                {
                    OpenDatabaseConnection();
                }

                // Recupera il VBook con l'ID specificato
                var vbook = connection.Table<VbookInDB>().FirstOrDefault(v => v.Id == vBookId);

                if (vbook == null)
                {
                    // When nothing is found the result is default(T): null for reference types, 0
                    // or false for value types. A caller cannot tell that apart from a stored
                    // default.
                    return default(T); // Se il VBook non è trovato, restituisce il valore predefinito di T
                }

                // Usa l'espressione per estrarre il campo dal VBook
                var memberExpression = fieldSelector.Body as MemberExpression;

                if (memberExpression != null)
                {
                    var propertyInfo = memberExpression.Member as PropertyInfo;

                    if (propertyInfo != null)
                    {
                        // Only a selector that is a plain property access such as v => v.Title is
                        // supported. Any other expression yields default(T) even when the book
                        // exists.
                        return (T)propertyInfo.GetValue(vbook); // Restituisce il valore del campo selezionato
                    }
                }

                return default(T); // Se non è possibile ottenere il campo, restituisce il valore predefinito di T
            });
        }
        catch (Exception ex)
        {
            // Gestisci eventuali errori
            MyDebug.LogError($"Errore durante il recupero del campo VBook con ID {vBookId}: {ex.Message}");
            return default(T); // Restituisce il valore predefinito di T in caso di errore
        }
    }


    /// <summary>
    /// chiude connessione se non è null
    /// </summary>
    private static void CloseConnection()
    {
        // Safe to call repeatedly, because the static field is cleared and later calls do nothing.
        if (connection != null)
        {
            connection.Close();
            connection.Dispose();  // Assicura che le risorse vengano rilasciate correttamente
            connection = null;

            // Forzare il garbage collector ad eseguire il pulizia
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    /// <summary>
    /// fornisce il deviceID per il campo in tabella del database
    /// </summary>
    public static string GetDeviceIdForDatabase()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    void OnApplicationQuit()
    {
        if (connection != null)
        {
            // Quit handlers run only if a test write still succeeds. A store that is read-only or
            // undecryptable gets no quit writes but is still closed.
            if (!IsDBReadOnly())
            {
                // chiama i metodi messi in UnityEvent
                methodsToCallOnAppQuit?.Invoke();
            }

            CloseConnection(); // Chiudi la connessione quando l'app si chiude
        }
    }
}
