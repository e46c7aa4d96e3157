/* Stand-in for the week library nosem.dll: no_semaine reads a date written d/M/yyyy and
   returns its ISO 8601 year and week as yyyyww (202410 for 4/3/2024), 0 when the text is no
   such date. */
#include <stdio.h>

static int jours_mois(int m, int a)
{
    static const int j[] = { 31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31 };
    int bis = (a % 4 == 0 && a % 100 != 0) || a % 400 == 0;
    return m == 2 ? 28 + bis : j[m - 1];
}

/* day of the year, 1 to 366 */
static int jour_annee(int j, int m, int a)
{
    int n = j;
    for (int i = 1; i < m; i++)
        n += jours_mois(i, a);
    return n;
}

/* day of the week, 1 Monday to 7 Sunday */
static int jour_semaine(int j, int m, int a)
{
    static const int t[] = { 0, 3, 2, 5, 0, 3, 5, 1, 4, 6, 2, 4 };
    if (m < 3)
        a -= 1;
    int d = (a + a / 4 - a / 100 + a / 400 + t[m - 1] + j) % 7; /* 0 Sunday */
    return d == 0 ? 7 : d;
}

static int semaines_annee(int a)
{
    int js = jour_semaine(1, 1, a);
    int bis = (a % 4 == 0 && a % 100 != 0) || a % 400 == 0;
    return (js == 4 || (bis && js == 3)) ? 53 : 52;
}

int no_semaine(const char *date)
{
    int j, m, a;
    char fin;
    if (date == NULL || sscanf(date, "%d/%d/%d%c", &j, &m, &a, &fin) != 3)
        return 0;
    if (a < 1 || a > 9999 || m < 1 || m > 12 || j < 1 || j > jours_mois(m, a))
        return 0;

    int sem = (jour_annee(j, m, a) - jour_semaine(j, m, a) + 10) / 7;
    if (sem < 1) {
        a -= 1;
        sem = semaines_annee(a);
    } else if (sem > semaines_annee(a)) {
        a += 1;
        sem = 1;
    }
    return a * 100 + sem;
}
