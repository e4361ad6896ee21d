-- dati dell'esempio (eseguiti da Global.asax dopo lo schema)
INSERT INTO Config (chiave, valore) VALUES ('nomeSito', 'Esempio')
GO
INSERT INTO Lingue (Lingua) VALUES ('IT')
GO
INSERT INTO Vocabolario (Lingua, Lemma, Traduzione) VALUES ('IT', 'BENVENUTO', 'Benvenuto'), ('IT', 'LOGIN_ERRATO', 'Utente o password errati'), ('IT', 'MENU_ANAG', 'Anagrafiche'), ('IT', 'VOCE_CLIENTI', 'Clienti'), ('IT', 'VOCE_FORNITORI', 'Fornitori')
GO
INSERT INTO CDC (COD_CDC, DESCRIZIONE, POSIZIONE) VALUES ('C1', 'Sede', '1'), ('C2', 'Produzione', '1.1'), ('C3', 'Magazzino', '1.2')
GO
INSERT INTO UTENTE (DOMINIO, USER_NAME, COGNOME, NOME, STATO, MATRICOLA, COD_CDC, EMAIL, SIGLA, COD_LINGUA, ABILITATO) VALUES ('ESEMPIO', 'demo', 'Utente', 'Demo', '1', 'D001', 'C1', 'demo@esempio.it', 'UD', 'IT', 's')
GO
INSERT INTO UserData (USER_NAME, PASSWORD) VALUES ('demo', 'demo')
GO
INSERT INTO DIRITTI (USER_NAME, COD_CDC, COD_MODULO, COD_FUNZIONE, LIVELLO) VALUES ('demo', 'C1', 'ESEMPIO', 'F_BASE', '-1')
GO
INSERT INTO Permessi (COD_PERMESSO, NOME, DESCRIZIONE, URL, GRUPPO, NUMERO) VALUES ('P_ANAG', 'MENU_ANAG', 'MENU_ANAG', 'Default.aspx', 'A', 0), ('P_CLI', 'VOCE_CLIENTI', 'VOCE_CLIENTI', 'Default.aspx?vista=clienti', 'A', 1), ('P_FOR', 'VOCE_FORNITORI', 'VOCE_FORNITORI', 'Default.aspx?vista=fornitori', 'A', 2)
GO
INSERT INTO Permessi2Funzione (COD_FUNZIONE, COD_PERMESSO, READWRITE) VALUES ('F_BASE', 'P_ANAG', 'S'), ('F_BASE', 'P_CLI', 'S'), ('F_BASE', 'P_FOR', 'N')
GO
