/* Stand-in for user32.dll's PostMessage, which Mono has not: it hands each message to the
   handler that the MediaCenter stand-in registers, as the player's window would receive it. */
typedef int (*post_message_handler)(void *hwnd, unsigned int msg, unsigned int wParam, unsigned int lParam);

static post_message_handler handler;

void SetPostMessageHandler(post_message_handler h)
{
    handler = h;
}

int PostMessage(void *hwnd, unsigned int msg, unsigned int wParam, unsigned int lParam)
{
    return handler ? handler(hwnd, msg, wParam, lParam) : 0;
}
