// Imported by ChatPrompt: helpers for the prompt text box (an ElementReference arrives as the element).
window.resizeTextarea = function (el) {
  if (!el) return;
  el.style.height = 'auto';
  el.style.height = Math.min(el.scrollHeight, 150) + 'px';
};
window.getTextareaHeight = function (el) {
  return el ? el.style.height || (el.scrollHeight + 'px') : 'auto';
};
window.moveCursorToEnd = function (el) {
  if (!el) return;
  el.focus();
  el.selectionStart = el.selectionEnd = el.value.length;
};
// Close a collapsible panel (the prompt's "More" panel) by its id.
window.closeToggle = function (id) {
  const c = document.getElementById(id);
  if (c) c.classList.remove('show');
  document.querySelectorAll('[data-bs-target="#' + id + '"]').forEach(function (t) {
    t.classList.add('collapsed');
    t.setAttribute('aria-expanded', 'false');
  });
};
// Enter sends the prompt (ChatPrompt.HandleKeyDown, which also adds the line break for Shift+Enter): the browser must not insert one too.
if (!window.promptEnterListener) {
  window.promptEnterListener = true;
  document.addEventListener('keydown', function (e) {
    if (e.key === 'Enter' && e.target.classList && e.target.classList.contains('chat-input')) e.preventDefault();
  }, true);
}
