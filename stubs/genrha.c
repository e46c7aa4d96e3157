/* Stand-in for the grouper genrha.dll: it groups nothing. It returns 0 when its input file
   exists and 1 when not. */
#include <stdio.h>

int genrha(const char *fic_entree, const char *fic_sortie, const char *mois, const char *annee,
           const char *typ_traitement, const char *ver_genrha, const char *rep_sortie,
           const char *rep_table)
{
    FILE *f = fic_entree == NULL ? NULL : fopen(fic_entree, "r");
    (void)fic_sortie; (void)mois; (void)annee; (void)typ_traitement;
    (void)ver_genrha; (void)rep_sortie; (void)rep_table;
    if (f == NULL)
        return 1;
    fclose(f);
    return 0;
}
