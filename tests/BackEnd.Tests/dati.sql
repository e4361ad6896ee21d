-- dati di prova per i test (eseguiti con dbUpdateManager.execSql dopo lo schema)
INSERT INTO Lingue (Lingua) VALUES ('IT'), ('EN')
GO
INSERT INTO Vocabolario (Lingua, Lemma, Traduzione) VALUES ('IT', 'CIAO', 'Ciao'), ('EN', 'CIAO', 'Hello'), ('IT', 'MENU_A', 'Menu A'), ('IT', 'DESCR_A', 'Descrizione A'), ('IT', 'VOCE_1', 'Voce uno'), ('IT', 'VOCE_2', 'Voce due'), ('EN', 'VOCE_1', 'Item one'), ('IT', 'CONFERMADEL', 'Confermi?')
GO
INSERT INTO CDC (COD_CDC, DESCRIZIONE, POSIZIONE) VALUES ('C1', 'Sede', '1'), ('C2', 'Reparto A', '1.1'), ('C3', 'Reparto B', '1.2'), ('C4', 'Filiale', '2'), ('C5', 'Ufficio filiale', '2.1')
GO
INSERT INTO UTENTE (DOMINIO, USER_NAME, COGNOME, NOME, STATO, MATRICOLA, COD_CDC, EMAIL, SIGLA, COD_LINGUA, ABILITATO) VALUES ('DOM', 'mrossi', 'Rossi', 'Mario', '1', 'M001', 'C1', 'mario.rossi@prova.it', 'MR', 'IT', 's'), ('DOM', 'jsmith', 'Smith', 'John', '1', 'M002', 'C4', 'john.smith@prova.it', 'JS', 'EN', 's'), ('DOM', 'nessuno', 'Senza', 'Diritti', '1', 'M003', 'C4', 'senza@prova.it', 'SD', NULL, 's')
GO
INSERT INTO UserData (USER_NAME, PASSWORD) VALUES ('mrossi', 'segreta')
GO
INSERT INTO FUNZIONE (COD_FUNZIONE, COD_MODULO, DESCRIZIONE) VALUES ('F_BASE', 'TEST', 'Base'), ('F_ADMIN', 'TEST', 'Amministrazione'), ('F_ALTRO', 'TEST', 'Altro')
GO
INSERT INTO DIRITTI (USER_NAME, COD_CDC, COD_MODULO, COD_FUNZIONE, LIVELLO) VALUES ('mrossi', 'C1', 'TEST', 'F_BASE', '-1'), ('mrossi', 'C2', 'TEST', 'F_ADMIN', '-1'), ('jsmith', 'C4', 'TEST', 'F_BASE', '-1'), ('ada@prova.it', 'C1', 'TEST', 'F_BASE', '-1')
GO
INSERT INTO Permessi (COD_PERMESSO, NOME, DESCRIZIONE, URL, GRUPPO, NUMERO) VALUES ('P_MENU', 'MENU_A', 'DESCR_A', 'menuA.aspx', 'G1', 0), ('P_V1', 'VOCE_1', 'VOCE_1', 'pagina1.aspx', 'G1', 1), ('P_V2', 'VOCE_2', 'VOCE_2', 'pagina2', 'G1', 2)
GO
INSERT INTO Permessi2Funzione (COD_FUNZIONE, COD_PERMESSO, READWRITE) VALUES ('F_BASE', 'P_MENU', 'N'), ('F_BASE', 'P_V1', 'S'), ('F_ADMIN', 'P_V2', 'N')
GO
INSERT INTO Utenti (email, AuthKey, numAuth, cognome, nome, CodGruppo, reqReset) VALUES ('ada@prova.it', 'chiaveInChiaro', 2, 'Lovelace', 'Ada', 'IT#GRUPPO', 0), ('bob@prova.it', NULL, 0, 'Bob', 'Bobbi', NULL, 0)
GO
