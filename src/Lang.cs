/*
 * Looks up UI text by a short key in English, French or Dutch, chosen by the static Current code.
 * Each key maps to one row whose columns follow the order of Codes. T picks the column through
 * Index and falls back to column 0, English, when that column is missing or empty. When the key is
 * unknown, T returns the key itself. The params overload fills {0}-style placeholders with
 * string.Format after the lookup. Everything is static and read on each call, so a change to
 * Current affects only later lookups, and text already fetched keeps its old language.
 */
using System;
using System.Collections.Generic;

namespace FlOverlay
{
    // Translations live here as one dictionary, keyed by a short id.
    // T("tab_fav") → current language; falls back to English, or to the key itself if missing.
    public static class Lang
    {
        /// <summary>
        /// Any value other than exactly "fr" or "nl" resolves to column 0. That includes null and
        /// casing variants such as "FR", because Index compares with ==, which is ordinal and
        /// case-sensitive. The field is public and unguarded, so whatever last wrote it decides the
        /// language for all following T calls.
        /// </summary>
        public static string Current = "en";
        /// <summary>
        /// A code's position here is its column in every row of Texts and must agree with the branches
        /// in Index: "en" is 0, "fr" 1 and "nl" 2. Adding a language means appending a code here, a
        /// name in Names at the same position, a branch in Index and a column in the rows. Rows
        /// that are not given the new column fall back to English.
        /// </summary>
        public static readonly string[] Codes = { "en", "fr", "nl" };
        /// <summary>
        /// Paired by position with Codes, so Names[i] labels Codes[i]. Both arrays must keep the
        /// same length and order.
        /// </summary>
        public static readonly string[] Names = { "English", "Français", "Nederlands" };

        /// <summary>
        /// An unknown key returns the key itself, so a mistyped key shows up as raw text such as
        /// "tab_favs" instead of throwing. A known key returns the column for Current, or row[0]
        /// when that column is missing or empty. Example: with Current set to "nl", T("btn_stats")
        /// returns row[2]. Keys match case-sensitively because Texts uses the default string comparer.
        /// </summary>
        public static string T(string key)
        {
            string[] row;
            // TryGetValue throws ArgumentNullException for a null key, so T(null) does not reach
            // the return-the-key fallback.
            if (!Texts.TryGetValue(key, out row)) return key;
            // Index is evaluated again on every call rather than stored. That is what lets a
            // change to Current take effect on the very next lookup.
            int i = Index;
            // The length check protects rows with fewer columns than there are languages. The
            // empty check lets a row leave a translation blank and still show English. row[0] is
            // never checked itself, so every row needs an English entry.
            return (i < row.Length && !string.IsNullOrEmpty(row[i])) ? row[i] : row[0];
        }

        /// <summary>
        /// Placeholders are filled after the language fallback, so every translation of a key must
        /// use the same placeholder numbers. string.Format throws FormatException when a text
        /// refers to an index beyond the arguments given. For example, "s_streakline" uses {0} and
        /// {1}, so it needs two arguments in every language. An unknown key is formatted as if it
        /// were the text.
        /// </summary>
        public static string T(string key, params object[] args) => string.Format(T(key), args);

        /// <summary>
        /// Maps Current to a column of Texts and always yields 0, 1 or 2.
        /// </summary>
        static int Index
        {
            get
            {
                if (Current == "fr") return 1;
                if (Current == "nl") return 2;
                // This default matches T's own fallback to row[0], so an unrecognised code shows
                // English everywhere rather than raw keys.
                return 0;
            }
        }

        /// <summary>
        /// Each row is ordered {English, French, Dutch}, following Codes, and keys are grouped by
        /// screen area. The dictionary is built once, when Lang is first used. A duplicate key in
        /// this initializer makes Add throw, which surfaces as a TypeInitializationException on the
        /// first use of any Lang member. Texts containing {n} must be read through the params
        /// overload of T, otherwise the braces appear as they are.
        /// </summary>
        static readonly Dictionary<string, string[]> Texts = new Dictionary<string, string[]>
        {
            // ---- app-wide / overlay
            { "drop_hint",       new[]{ "drop a .flp or .zip anywhere",                       "déposez un .flp ou .zip ici",                "sleep hier een .flp of .zip" } },
            { "search_ph",       new[]{ "Search projects…",                                   "Rechercher des projets…",                    "Projecten zoeken…" } },
            { "tab_fav",         new[]{ "Favourites",                                         "Favoris",                                    "Favorieten" } },
            { "tab_proj",        new[]{ "Projects",                                           "Projets",                                    "Projecten" } },
            { "tab_backups",     new[]{ "Backups",                                            "Sauvegardes",                                "Back-ups" } },
            { "count_scanning",  new[]{ "{0} found · scanning",                               "{0} trouvés · analyse",                      "{0} gevonden · scannen" } },
            { "count_one",       new[]{ "{0} project",                                        "{0} projet",                                 "{0} project" } },
            { "count_many",      new[]{ "{0} projects",                                       "{0} projets",                                "{0} projecten" } },
            { "sort_Date",       new[]{ "DATE",                                               "DATE",                                       "DATUM" } },
            { "sort_Name",       new[]{ "NAME",                                               "NOM",                                        "NAAM" } },
            { "sort_Size",       new[]{ "SIZE",                                               "TAILLE",                                     "GROOTTE" } },
            { "sort_Opened",     new[]{ "OPENED",                                             "OUVERT",                                     "GEOPEND" } },

            // ---- loading overlay
            { "loading_title",   new[]{ "FL Search is loading all your data…",                "FL Search charge toutes vos données…",       "FL Search laadt al je gegevens…" } },
            { "loading_sub",     new[]{ "{0} projects found so far",                          "{0} projets trouvés jusqu'ici",              "{0} projecten tot nu toe" } },
            { "nothing_here",    new[]{ "Nothing here yet.",                                  "Rien ici pour l'instant.",                   "Hier staat nog niets." } },
            { "drop_fav",        new[]{ "Drag projects here to favourite them",               "Glissez des projets ici pour les garder",    "Sleep projecten hierheen om te bewaren" } },

            // ---- project detail modal
            { "btn_open",        new[]{ "Open",                                               "Ouvrir",                                     "Openen" } },
            { "btn_addfolder",   new[]{ "Add folder",                                         "Ajouter un dossier",                         "Map toevoegen" } },
            { "btn_rescan",      new[]{ "Rescan",                                             "Réanalyser",                                 "Opnieuw scannen" } },
            { "btn_back",        new[]{ "‹  Back",                                            "‹  Retour",                                  "‹  Terug" } },
            { "btn_loadfl",      new[]{ "Load in FL Studio",                                  "Ouvrir dans FL Studio",                      "Openen in FL Studio" } },
            { "btn_stats",       new[]{ "Stats",                                              "Stats",                                      "Stats" } },
            { "d_tempo",         new[]{ "Tempo",                                              "Tempo",                                      "Tempo" } },
            { "d_ppq",           new[]{ "PPQ",                                                "PPQ",                                        "PPQ" } },
            { "d_channels",      new[]{ "Channels",                                           "Canaux",                                     "Kanalen" } },
            { "d_patterns",      new[]{ "Patterns",                                           "Motifs",                                     "Patronen" } },
            { "d_flver",         new[]{ "FL version",                                         "Version FL",                                 "FL-versie" } },
            { "d_artist",        new[]{ "Artist",                                             "Artiste",                                    "Artiest" } },
            { "d_genre",         new[]{ "Genre",                                              "Genre",                                      "Genre" } },
            { "d_size",          new[]{ "Size",                                               "Taille",                                     "Grootte" } },
            { "d_modified",      new[]{ "Modified",                                           "Modifié",                                    "Gewijzigd" } },
            { "d_plugins",       new[]{ "PLUGINS",                                            "PLUGINS",                                    "PLUG-INS" } },
            { "d_more",          new[]{ "+{0} more",                                          "+{0} autres",                                "+{0} meer" } },
            { "d_unreadable",    new[]{ "Couldn't read that file",                            "Impossible de lire ce fichier",              "Kan dit bestand niet lezen" } },
            { "d_in",            new[]{ "in {0}",                                             "dans {0}",                                   "in {0}" } },

            // ---- stats view
            { "s_title",         new[]{ "Producer stats",                                     "Statistiques",                               "Statistieken" } },
            { "s_projects",      new[]{ "PROJECTS",                                           "PROJETS",                                    "PROJECTEN" } },
            { "s_backups",       new[]{ "BACKUPS",                                            "SAUVEGARDES",                                "BACK-UPS" } },
            { "s_size",          new[]{ "TOTAL SIZE",                                         "TAILLE TOTALE",                              "TOTALE GROOTTE" } },
            { "s_streak",        new[]{ "WEEK STREAK",                                        "SEMAINES DE SUITE",                          "WEKEN OP RIJ" } },
            { "s_tempo",         new[]{ "TEMPO",                                              "TEMPO",                                      "TEMPO" } },
            { "s_topplugins",    new[]{ "TOP PLUGINS",                                        "PLUGINS LES PLUS UTILISÉS",                  "MEEST GEBRUIKTE PLUG-INS" } },
            { "s_activity",      new[]{ "ACTIVITY",                                           "ACTIVITÉ",                                   "ACTIVITEIT" } },
            { "s_analysing",     new[]{ "Analysing your projects…",                           "Analyse de vos projets…",                    "Je projecten analyseren…" } },
            { "s_updating",      new[]{ "updating",                                           "mise à jour",                                "bijwerken" } },
            { "s_streakline",    new[]{ "{0}-week streak   ·   {1} active days this month",   "{0} semaines de suite   ·   {1} jours actifs ce mois-ci",  "{0} weken op rij   ·   {1} actieve dagen deze maand" } },

            // ---- settings (tray menu)
            { "set_title",       new[]{ "Settings",                                           "Paramètres",                                 "Instellingen" } },
            { "set_accent",      new[]{ "ACCENT COLOUR",                                      "COULEUR D'ACCENT",                           "ACCENTKLEUR" } },
            { "set_features",    new[]{ "FEATURES",                                           "FONCTIONS",                                  "FUNCTIES" } },
            { "set_language",    new[]{ "LANGUAGE",                                           "LANGUE",                                     "TAAL" } },
            { "press_combo",     new[]{ "Press a key combo…",                                 "Appuyez sur une combinaison…",               "Druk op een toetscombinatie…" } },
            { "t_quick",         new[]{ "Quick search",                                       "Recherche rapide",                           "Snelzoeken" } },
            { "t_quick_d",       new[]{ "Opens search from anywhere",                         "Ouvre la recherche depuis partout",          "Opent zoeken vanaf overal" } },
            { "t_short",         new[]{ "Shortcut",                                           "Raccourci",                                  "Sneltoets" } },
            { "t_short_d",       new[]{ "Click to set a new key combo",                       "Cliquez pour changer la combinaison",        "Klik voor een nieuwe combinatie" } },
            { "t_notif",         new[]{ "Notifications",                                      "Notifications",                              "Meldingen" } },
            { "t_notif_d",       new[]{ "Popups in the top right corner",                     "Fenêtres en haut à droite",                  "Pop-ups rechtsboven" } },
            { "t_anim",          new[]{ "Animations",                                         "Animations",                                 "Animaties" } },
            { "t_anim_d",        new[]{ "Fades, sliding and easing",                          "Fondus et glissements",                      "Vervagen en schuiven" } },
            { "t_startup",       new[]{ "Start with Windows",                                 "Lancer au démarrage",                        "Starten met Windows" } },
            { "t_startup_d",     new[]{ "Launch FL Search when you log in",                   "Ouvre FL Search à la connexion",             "Start FL Search bij het inloggen" } },
            { "t_pos",           new[]{ "Remember window position",                           "Retenir la position de la fenêtre",          "Vensterpositie onthouden" } },
            { "t_pos_d",         new[]{ "Reopen where you left the window",                   "Rouvre où vous l'aviez laissée",             "Heropent waar je hem liet staan" } },

            // ---- context menu
            { "m_reveal",        new[]{ "Reveal in Explorer",                                 "Afficher dans l'Explorateur",                "Tonen in Verkenner" } },
            { "m_copypath",      new[]{ "Copy path",                                          "Copier le chemin",                           "Pad kopiëren" } },
            { "m_fav",           new[]{ "Favourite",                                          "Ajouter aux favoris",                        "Aan favorieten toevoegen" } },
            { "m_unfav",         new[]{ "Unfavourite",                                        "Retirer des favoris",                        "Uit favorieten halen" } },
            { "m_latestbackup",  new[]{ "Open latest backup",                                 "Ouvrir la dernière sauvegarde",              "Nieuwste back-up openen" } },
            { "m_delete",        new[]{ "Delete (to Recycle Bin)…",                           "Supprimer (corbeille)…",                     "Verwijderen (prullenbak)…" } },
            { "m_expand",        new[]{ "Expand",                                             "Développer",                                 "Uitklappen" } },
            { "m_collapse",      new[]{ "Collapse",                                           "Réduire",                                    "Inklappen" } },
            { "m_removefav",     new[]{ "Remove from favourites",                             "Retirer des favoris",                        "Uit favorieten verwijderen" } },

            // ---- dialogs
            { "dlg_delete_q",    new[]{ "Move this project to the Recycle Bin?\n\n{0}",      "Déplacer ce projet vers la corbeille ?\n\n{0}",  "Dit project naar de prullenbak verplaatsen?\n\n{0}" } },
            { "dlg_delete_t",    new[]{ "Delete project",                                     "Supprimer le projet",                        "Project verwijderen" } },
            { "dlg_delfail",     new[]{ "Couldn't delete:\n{0}",                              "Suppression impossible :\n{0}",              "Verwijderen mislukt:\n{0}" } },
            { "dlg_delfail_t",   new[]{ "Delete failed",                                      "Échec de la suppression",                    "Verwijderen mislukt" } },

            // ---- notifications
            { "n_scandone",      new[]{ "Scan finished",                                      "Analyse terminée",                           "Scan klaar" } },
            { "n_scanstopped",   new[]{ "Scan stopped",                                       "Analyse arrêtée",                            "Scan gestopt" } },
            { "n_scanfound",     new[]{ "{0} projects found",                                 "{0} projets trouvés",                        "{0} projecten gevonden" } },
            { "n_scanidle",      new[]{ "Nothing new for 2 min · {0} projects — press Rescan to keep looking",  "Rien de neuf depuis 2 min · {0} projets — appuyez sur Réanalyser",  "2 min niets nieuws · {0} projecten — druk op Opnieuw scannen" } },
            { "n_fav",           new[]{ "Favourited",                                         "Ajouté aux favoris",                         "Toegevoegd aan favorieten" } },
            { "n_unfav",         new[]{ "Unfavourited",                                       "Retiré des favoris",                         "Uit favorieten gehaald" } },
            { "n_copied",        new[]{ "Copied path",                                        "Chemin copié",                               "Pad gekopieerd" } },
            { "n_nobackups",     new[]{ "No backups found",                                   "Aucune sauvegarde trouvée",                  "Geen back-ups gevonden" } },
            { "n_binned",        new[]{ "Moved to Recycle Bin",                               "Déplacé vers la corbeille",                  "Naar prullenbak verplaatst" } },
            { "n_opening",       new[]{ "Opening in FL Studio",                               "Ouverture dans FL Studio",                   "Openen in FL Studio" } },
            { "n_cantopen",      new[]{ "Couldn't open",                                      "Ouverture impossible",                       "Kan niet openen" } },
            { "n_folderfav",     new[]{ "Folder favourited",                                  "Dossier ajouté aux favoris",                 "Map toegevoegd aan favorieten" } },
            { "n_alreadyfav",    new[]{ "Already in favourites",                              "Déjà dans les favoris",                      "Staat al in favorieten" } },
            { "n_removedfav",    new[]{ "Removed from favourites",                            "Retiré des favoris",                         "Uit favorieten verwijderd" } },
            { "n_ready",         new[]{ "FL Search is ready",                                 "FL Search est prêt",                         "FL Search is klaar" } },
            { "n_scanningfor",   new[]{ "Scanning for your projects",                         "Recherche de vos projets",                   "Zoeken naar je projecten" } },
            { "n_press",         new[]{ "Press {0}",                                          "Appuyez sur {0}",                            "Druk op {0}" } },
            { "n_opensearch",    new[]{ "Opens quick search from anywhere",                   "Ouvre la recherche rapide partout",          "Opent snelzoeken vanaf overal" } },
            { "n_hotkeybusy",    new[]{ "Shortcut unavailable",                               "Raccourci indisponible",                     "Sneltoets niet beschikbaar" } },
            { "n_hotkeybusy_d",  new[]{ "{0} is taken by another app",                        "{0} est déjà pris par une autre appli",      "{0} is al in gebruik door een andere app" } },
            { "n_needmod",       new[]{ "Needs a modifier",                                   "Modificateur requis",                        "Modificatietoets nodig" } },
            { "n_needmod_d",     new[]{ "Hold Ctrl, Alt or Shift as well",                    "Maintenez aussi Ctrl, Alt ou Maj",           "Houd ook Ctrl, Alt of Shift ingedrukt" } },
            { "n_langset",       new[]{ "Language changed",                                   "Langue modifiée",                            "Taal gewijzigd" } },

            // ---- time ago
            { "ago_now",         new[]{ "just now",                                           "à l'instant",                                "zojuist" } },
            { "ago_m",           new[]{ "{0}m ago",                                           "il y a {0} min",                             "{0} min geleden" } },
            { "ago_h",           new[]{ "{0}h ago",                                           "il y a {0} h",                               "{0} u geleden" } },
            { "ago_d",           new[]{ "{0}d ago",                                           "il y a {0} j",                               "{0} d geleden" } },
            { "ago_mo",          new[]{ "{0}mo ago",                                          "il y a {0} mois",                            "{0} mnd geleden" } },
            { "ago_y",           new[]{ "{0}y ago",                                           "il y a {0} an(s)",                           "{0} jr geleden" } },
            { "opened_ago",      new[]{ "opened {0}",                                         "ouvert {0}",                                 "geopend {0}" } },
            { "fav_folder",      new[]{ "folder",                                             "dossier",                                    "map" } },
            { "fav_nprojects",   new[]{ "{0} projects",                                       "{0} projets",                                "{0} projecten" } },

            // ---- spotlight
            { "sp_ph",           new[]{ "Search your projects…",                              "Recherchez vos projets…",                    "Zoek je projecten…" } },
            { "sp_more",         new[]{ "More results",                                       "Plus de résultats",                          "Meer resultaten" } },
            { "sp_hint",         new[]{ "↵  Load in FL Studio      ↑↓  Select      Tab  More results      Esc  Close",
                                        "↵  Ouvrir dans FL Studio      ↑↓  Choisir      Tab  Plus      Échap  Fermer",
                                        "↵  Openen in FL Studio      ↑↓  Kiezen      Tab  Meer      Esc  Sluiten" } },
            { "sp_type",         new[]{ "Start typing to search your projects",              "Tapez pour rechercher vos projets",          "Typ om je projecten te zoeken" } },
            { "sp_nomatch",      new[]{ "No matches — press Tab to search in the full app",  "Aucun résultat — appuyez sur Tab pour chercher dans l'appli", "Niets gevonden — druk op Tab om in de app te zoeken" } },
        };
    }
}
