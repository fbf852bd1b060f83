/* Stand-in of the book's native server library (server_dll), which can't be had here.
   The book is the folder named by INTERNA_DATA: each file is one document, its name the
   document's address, its first line the title and the rest the text. RebuildIndex writes the
   folder's ".index", one line a document (address, title and text, split by tabs), which
   BookSearch searches without regard to case. Each C int stands for a C# bool. */
#define _GNU_SOURCE
#include <dirent.h>
#include <locale.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <wchar.h>
#include <wctype.h>

typedef struct { const char *url; const char *title; int score; } BookSearchResult;

static char bookDir[4096];
static BookSearchResult *results;
static int resultCount;
static volatile int indexing, indexPosition, indexCount, breakIndexing;

static int isDocument(const struct dirent *entry) { return entry->d_name[0] != '.'; }

static int listDocuments(struct dirent ***documents)
{
    return scandir(bookDir, documents, isDocument, alphasort);
}

static void bookPath(char *path, const char *name) { snprintf(path, 8192, "%s/%s", bookDir, name); }

int InitServer(void)
{
    const char *dir = getenv("INTERNA_DATA");
    DIR *handle = dir ? opendir(dir) : NULL;
    if (!handle)
        return 0;
    closedir(handle);
    snprintf(bookDir, sizeof bookDir, "%s", dir);
    return 1;
}

int EndServer(void)
{
    bookDir[0] = 0;
    return 1;
}

/* The text in lower case, as wide characters; NULL where it is no UTF-8. */
static wchar_t *fold(const char *text)
{
    static locale_t utf8;
    if (!utf8)
        utf8 = newlocale(LC_CTYPE_MASK, "C.UTF-8", 0);
    locale_t previous = uselocale(utf8);
    size_t length = mbstowcs(NULL, text, 0);
    wchar_t *folded = length == (size_t)-1 ? NULL : malloc((length + 1) * sizeof *folded);
    if (folded)
    {
        mbstowcs(folded, text, length + 1);
        for (wchar_t *c = folded; *c; c++)
            *c = towlower(*c);
    }
    uselocale(previous);
    return folded;
}

static int byScore(const void *a, const void *b)
{
    return ((const BookSearchResult *)b)->score - ((const BookSearchResult *)a)->score;
}

void DeleteBookSearchResults(void)
{
    for (int i = 0; i < resultCount; i++)
    {
        free((char *)results[i].url);
        free((char *)results[i].title);
    }
    free(results);
    results = NULL;
    resultCount = 0;
}

/* needReindex is set where the index is missing or older than a document. */
int BookSearch(const char *phrase, int *needReindex)
{
    char path[8192], *line = NULL;
    size_t capacity = 0;
    struct stat index, document;
    struct dirent **documents;
    DeleteBookSearchResults();
    if (!bookDir[0])
        return 0;
    bookPath(path, ".index");
    *needReindex = stat(path, &index) != 0;
    int count = listDocuments(&documents);
    for (int i = 0; i < count; i++)
    {
        char documentPath[8192];
        bookPath(documentPath, documents[i]->d_name);
        if (!*needReindex && stat(documentPath, &document) == 0
            && (document.st_mtim.tv_sec > index.st_mtim.tv_sec
                || (document.st_mtim.tv_sec == index.st_mtim.tv_sec && document.st_mtim.tv_nsec > index.st_mtim.tv_nsec)))
            *needReindex = 1;
        free(documents[i]);
    }
    if (count >= 0)
        free(documents);
    FILE *file = fopen(path, "r");
    wchar_t *needle = fold(phrase);
    while (file && needle && *needle && getline(&line, &capacity, file) > 0)
    {
        line[strcspn(line, "\n")] = 0;
        char *title = strchr(line, '\t');
        if (!title)
            continue;
        *title++ = 0;
        wchar_t *text = fold(title);
        int score = 0;
        for (wchar_t *found = text; found && (found = wcsstr(found, needle)); found += wcslen(needle))
            score++;
        free(text);
        if (score > 0)
        {
            results = realloc(results, (resultCount + 1) * sizeof *results);
            title[strcspn(title, "\t")] = 0;
            results[resultCount++] = (BookSearchResult){ strdup(line), strdup(title), score };
        }
    }
    free(line);
    free(needle);
    if (file)
        fclose(file);
    qsort(results, resultCount, sizeof *results, byScore);
    return 1;
}

int GetNextBookSearchResult(int *position, BookSearchResult *result)
{
    if (*position + 1 >= resultCount)
        return 0;
    *result = results[++*position];
    return 1;
}

static int ascending(const void *a, const void *b)
{
    unsigned x = *(const unsigned *)a, y = *(const unsigned *)b;
    return (x > y) - (x < y);
}

/* Rozdzial.12.1 has the parent 12, Rozdzial.12 the parent 0. */
int GetNextChapterParentID(int *position, unsigned *id)
{
    struct dirent **documents;
    int count = listDocuments(&documents), parentCount = 0;
    unsigned *parents = malloc((count > 0 ? count : 1) * sizeof *parents);
    for (int i = 0; i < count; i++)
    {
        unsigned number;
        char dot;
        if (strncmp(documents[i]->d_name, "Rozdzial.", 9) == 0)
            parents[parentCount++] = sscanf(documents[i]->d_name + 9, "%u%c", &number, &dot) == 2 && dot == '.' ? number : 0;
        free(documents[i]);
    }
    if (count >= 0)
        free(documents);
    qsort(parents, parentCount, sizeof *parents, ascending);
    int distinct = 0;
    for (int i = 0; i < parentCount; i++)
        if (distinct == 0 || parents[distinct - 1] != parents[i])
            parents[distinct++] = parents[i];
    int found = *position + 1 < distinct;
    if (found)
        *id = parents[++*position];
    free(parents);
    return found;
}

/* Writes the index one document at a time; BreakIndexing leaves the previous index as it was. */
void RebuildIndex(void)
{
    char path[8192], newIndex[8192], index[8192];
    struct dirent **documents;
    int count = listDocuments(&documents);
    if (count < 0)
        return;
    bookPath(newIndex, ".index.new");
    FILE *out = fopen(newIndex, "w");
    breakIndexing = 0;
    indexPosition = 0;
    indexCount = count;
    indexing = 1;
    for (int i = 0; i < count; i++)
    {
        bookPath(path, documents[i]->d_name);
        FILE *in = out && !breakIndexing ? fopen(path, "rb") : NULL;
        char *text = NULL;
        size_t capacity = 0;
        if (in && getdelim(&text, &capacity, 0, in) > 0)
        {
            char *end = strchr(text, '\n');
            for (char *c = text; *c; c++)
                if (*c == '\t' || *c == '\r' || *c == '\n')
                    *c = c == end ? '\t' : ' ';
            fprintf(out, "%s\t%s\n", documents[i]->d_name, text);
            indexPosition = i + 1;
        }
        free(text);
        if (in)
            fclose(in);
        free(documents[i]);
    }
    free(documents);
    if (out)
    {
        fclose(out);
        bookPath(index, ".index");
        if (breakIndexing)
            remove(newIndex);
        else
            rename(newIndex, index);
    }
    indexing = 0;
}

void BreakIndexing(void)
{
    breakIndexing = 1;
}

int GetIndexingProgress(int *type, int *position, int *maxPosition)
{
    *position = indexPosition;
    *maxPosition = indexCount;
    return indexing;
}
