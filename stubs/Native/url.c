/* Stand-in for the device's native side of URLReceiver ("__Internal"): it keeps the link that the
   operating system hands the app. Here the Player's `url` command hands it in. */
#include <stdlib.h>
#include <string.h>

static char *current_url;

/* The caller frees the copy it gets, as the .NET marshaller does with a returned string. */
char *nativeGetUrl(void)
{
    return strdup(current_url ? current_url : "");
}

void nativeResetUrl(void)
{
    free(current_url);
    current_url = NULL;
}

void nativeSetUrl(const char *url)
{
    nativeResetUrl();
    current_url = url ? strdup(url) : NULL;
}
