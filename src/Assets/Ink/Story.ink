// Storia di prova: un delitto a bordo dell'Espresso Stellare.
VAR PLAYER_NAME = "Barry"
VAR IN_INTERROGATION = false
VAR POETRY_CURTAINS_ACTIVE = false
VAR INVENTORY_SELECTED_ITEM = ""
LIST Inventory = biglietto, chiavedottone, letterastrappata

>>>>MoveToScreen(TitleScreen)
-> DONE

=== Name_Entry ===
>>>>PlayAddressableMusic(notte, 2)
>>>>PrepareForNameEntry
+ [>>>>NameEntryChoice]
- >>>>CloseNameEntry
Train:: Benvenuto a bordo dell'Espresso Stellare, {PLAYER_NAME}.
Barry:: Grazie. Cos'è tutto questo trambusto?
Train:: Stanotte qualcuno è morto su questo treno. Apri la mappa e raggiungi il salone.
>>>>EndConversation
-> DONE

=== Lounge ===
>>>>DoEstablishingShot(Lounge Car)
>>>>PlayMusicAfterDelay(salone, 2, 1)
>>>>ScreenShake(0.4, 0.5)
Il treno sobbalza su uno scambio. Nel salone c'è odore di caffè bruciato.
>>>>TestLog(salone pronto)
-> Dialogo
= contessa
Contessa:: Non ho nulla da dirle, {PLAYER_NAME}. # expression: surprised
>>>>EndConversation
-> DONE

=== Dialogo ===
Barry:: Capotreno, chi ha trovato il corpo?
Conductor:: Mia moglie, alle sei. Il signor Bianchi era riverso sul tavolo del ristorante.
Conductor's Wife:: Ho urlato così forte che si è svegliato tutto il treno!
Everyone:: È vero!
Arm:: Io dormivo nel bagagliaio. Non ho sentito niente.
Train:: Prossima fermata: Milano Centrale. Nessuno scende finché il caso non è chiuso.
-> Palco

=== Palco ===
Conductor:: Permetti che ti presenti i passeggeri. # stage: left # face: right # enter: arm # stage: arm_right
Arm:: Sono il Braccio destro del capotreno. # animateinfrom: arm_right # expression: sad
Contessa:: E io sono la Contessa. # stage: contessa_center # animatein # bringfront
Conductor:: La Contessa siede sempre al centro. # move:conductor from:left to:right # face: conductor_left # expression: conductor_angry # bringfront: conductor
Arm:: Devo tornare al lavoro. # exit: arm_right
Arm:: Anzi no, resto. # animateinfrom: left # face: arm_left
Contessa:: Che confusione. # expression: contessa_angry # exit: all_left
Nel salone restano solo le tazze vuote. # exit: allinstant
-> Inventario

=== Inventario ===
Conductor:: Il morto stringeva questo biglietto. Tienilo tu. # expression: happy
~ Inventory += biglietto
>>>>HighlightInventoryButton
>>>>PlayAddressableSFX(oggetto)
Conductor:: Ora è nel tuo inventario. Aprilo, guardalo da vicino e poi chiudilo.
>>>>DoInventoryTutorial
~ Inventory += (chiavedottone, letterastrappata)
Conductor:: Prendi anche la chiave d'ottone e la lettera strappata.
-> Scelte

=== Scelte ===
Conductor:: Da dove cominciamo?
+ [Dal vagone ristorante]
    Conductor:: È chiuso a chiave. Ci andremo dopo.
+ [Dalla cabina della vittima]
    Conductor:: L'ha sigillata la polizia ferroviaria.
- Contessa:: Cosa vuole da me, {PLAYER_NAME}?
+ [Dov'era a mezzanotte? >>>>AskChoice]
    Contessa:: Al bar, naturalmente.
+ [È stata lei! >>>>AccuseChoice]
    Contessa:: Che insolenza! # expression: angry
+ [Le mostro un oggetto >>>>InventoryChoice]
    {INVENTORY_SELECTED_ITEM:
    - "letterastrappata": Contessa:: La mia lettera! Dove l'ha trovata? # expression: surprised
    - else: Contessa:: Non l'ho mai visto.
    }
- Barry:: Chi ha visto nel corridoio dopo mezzanotte?
>>>>PrepareForTooManyChoices
+ [Il Capotreno]
+ [Il Braccio]
+ [La moglie del Capotreno]
+ [Il cuoco]
+ [Il macchinista]
+ [Un controllore]
+ [Nessuno]
- >>>>UnloadTooManyChoices
Contessa:: Non ricordo. Era buio.
-> Schermate

=== Schermate ===
Arm:: Nel vagone giochi c'è un cabinato. A cosa giocava la vittima?
>>>>PrepareForArcadeScreenChoices
+ [Flipper >>>>ArcadeChoice]
+ [Corsa spaziale >>>>ArcadeChoice]
+ [Tetramino >>>>ArcadeChoice]
- >>>>HideArcadeScreenChoices
Arm:: Il record è suo. E adesso, secondo te chi è stato?
>>>>PrepareForWhoDunnitScreenChoices
+ [Il Capotreno >>>>WhoDunnitChoice]
+ [La Contessa >>>>WhoDunnitChoice]
+ [Il Braccio >>>>WhoDunnitChoice]
- >>>>HideWhoDunnitScreenChoices
Arm:: Troppo presto per dirlo. In biblioteca, quale scaffale guardiamo?
>>>>PrepareForLibraryMapScreenChoices
+ [Gialli >>>>LibraryMapChoice]
+ [Poesia >>>>LibraryMapChoice]
+ [Atlanti >>>>LibraryMapChoice]
- >>>>HideLibraryMapScreenChoices
Arm:: Dietro i libri c'è una fotografia.
-> Effetti

=== Effetti ===
>>>>ShowImage(closeup, foto_vittima, 0.5)
Conductor:: Il signor Bianchi, la sera prima.
>>>>HideImage(closeup)
>>>>ShowImage(comic, vignetta_1)
>>>>ShowImage(comic, vignetta_2)
Conductor:: Così lo abbiamo trovato.
>>>>HideImage(comic)
>>>>ShowImage(standalonecomic, fumetto_1)
>>>>ShowImage(standalonecomic, fumetto_2)
>>>>HideImage(standalonecomic)
>>>>ShowImage(whiteboard, lavagna_indizi)
Barry:: Mettiamo gli indizi sulla lavagna.
>>>>HideImage(whiteboard)
~ IN_INTERROGATION = true
Barry:: Contessa, perché la sua lettera era nella tasca del morto?
Contessa:: Gliel'avevo scritta io. Lo amavo.
~ IN_INTERROGATION = false
~ POETRY_CURTAINS_ACTIVE = true
Arm:: Sui binari corre la notte, e il cuore di chi ama non dorme.
~ POETRY_CURTAINS_ACTIVE = false
>>>>FadeToBlack(1)
>>>>ToggleSepiaFilter(true)
>>>>FadeFromBlack(1)
Conductor's Wife:: Vent'anni fa, su questo stesso treno, Bianchi rubò la chiave della cassaforte.
>>>>FadeToWhite(0.5)
>>>>ToggleSepiaFilter(false)
>>>>FadeFromWhite(0.5)
>>>>FadeToTempBG(StageImages/binari_notte)
>>>>FadeFromBlack(1)
Barry:: Dal finestrino si vedono solo binari.
>>>>HideImage(tempbg)
>>>>PlayAddressableSFX(fischio)
>>>>StopMusic(1)
Train:: Attenzione: qualcuno ha sganciato la locomotiva.
Conductor:: Parlami quando sei pronto, {PLAYER_NAME}.
>>>>EndConversation
-> DONE

=== DreamGear ===
Conductor:: Per fermare la locomotiva devi essere veloce. Prima batti il mio record al DreamGear.
>>>>StartMinigame(5, DreamGear_Esito)
-> DONE

=== DreamGear_Esito(vinto) ===
{vinto == "True":
    Conductor:: Incredibile! Sei pronto: raggiungi la locomotiva dalla mappa. # expression: happy
    >>>>EndConversation
    -> DONE
}
Conductor:: Peccato. Riprovi?
+ [Riprova] -> DreamGear
+ [Più tardi]
    >>>>EndConversation
    -> DONE

=== Final_Push ===
>>>>InitFinalPushMinigame(7)
>>>>PlayAddressableMusic(inseguimento)
Conductor:: La locomotiva scappa con l'assassino! Corri, {PLAYER_NAME}!
>>>>SetTrainChaseStartEnd(0.1, 0.9)
>>>>StartFinalPushMinigameWithDelay(7, Final_Push_Salto, 1)
-> DONE

=== Final_Push_Salto(vinto) ===
Barry:: Ci sono quasi... Ora, un kickflip!
>>>>KickflipTrain
Train:: Intruso a bordo. Attivo le difese.
>>>>StartFinalPushMinigame(8, Final_Push_Fine)
-> DONE

=== Final_Push_Fine(vinto) ===
>>>>UnloadFinalPushMinigame
Barry:: Sono sulla locomotiva. Il macchinista confessa: è lui l'assassino.
-> Titoli

=== Titoli ===
>>>>PlayAddressableMusic(titoli, 1)
>>>>MoveToScreen(Credits)
-> DONE

=== Errori ===
>>>>NotACommand
Arm:: Questa riga ha un segno sconosciuto. # inchino
>>>>EndConversation
-> DONE

=== NoKnot ===
Non c'è nessuno con cui parlare.
>>>>EndConversation
-> DONE
