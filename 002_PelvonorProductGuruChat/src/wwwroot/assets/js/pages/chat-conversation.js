// Imported by MessageList: keep the conversation (#chatsimplebar) scrolled to the newest message,
// also while an answer streams in.
window.scrollChatToBottom = function () {
  const box = document.getElementById('chatsimplebar');
  if (box) box.scrollTop = box.scrollHeight;
};
if (!window.chatScrollObserver) {
  window.chatScrollObserver = new MutationObserver(function (changes) {
    if (changes.some(function (c) {
      const el = c.target.nodeType === 1 ? c.target : c.target.parentElement;
      return el && el.closest('#chatsimplebar');
    }))
      window.scrollChatToBottom();
  });
  window.chatScrollObserver.observe(document.body, { childList: true, subtree: true, characterData: true });
}
