// Functions the Chat's C# code calls by global name (IJSRuntime), plus the few Bootstrap
// data attributes the markup uses (dropdown, collapse, pill/tab), without Bootstrap itself.
(function () {
  // DownloadFile(base64, name): save the bytes as a file; text that is not base64 is saved as is.
  window.DownloadFile = function (content, fileName) {
    let blob;
    try {
      const bin = atob(content || '');
      const bytes = new Uint8Array(bin.length);
      for (let i = 0; i < bin.length; i++) bytes[i] = bin.charCodeAt(i);
      blob = new Blob([bytes], { type: 'application/octet-stream' });
    } catch (e) {
      blob = new Blob([content || ''], { type: 'text/plain' });
    }
    const a = document.createElement('a');
    a.href = URL.createObjectURL(blob);
    a.download = fileName || 'download';
    document.body.appendChild(a);
    a.click();
    setTimeout(function () { URL.revokeObjectURL(a.href); a.remove(); }, 1000);
  };

  // The right side bar is shown as an overlay on small screens; closing it removes that.
  window.CloseSideBar = function () {
    document.querySelectorAll('.user-profile-sidebar').forEach(function (s) { s.classList.remove('d-block'); });
  };

  // Chat page start: keep the conversation scrolled to the newest message.
  window.InitPage_ChatMessage = function () {
    if (window.scrollChatToBottom) window.scrollChatToBottom();
  };

  // Code blocks in answers: nothing to highlight without a highlighter; mark them for the stylesheet.
  window.CodeStyle = function () {
    document.querySelectorAll('.ctext-content pre').forEach(function (p) { p.classList.add('code-block'); });
  };

  // The embedded conversation uses the light colours.
  window.LightLayoutMode = function () {
    document.body.classList.add('light-mode');
  };

  // Menu highlighting: by the element name given, or else by the first part of the address.
  const menuTitles = { ChatBots: 'Chats', SavedMessages: 'Saved Messages', Documents: 'Template',
    Integrations: 'Vision', Prompting: 'Prompting', Users: 'Contacts', Notifications: 'Notifications' };
  window.setActiveMenuIcon = function (menuElement) {
    const key = menuElement || location.pathname.split('/')[1];
    const title = menuTitles[key] || menuTitles[location.pathname.split('/')[1]];
    document.querySelectorAll('#menuSideList > .nav-item').forEach(function (li) {
      const link = li.querySelector('.nav-link');
      if (!link || li.classList.contains('dropdown')) return;
      link.classList.toggle('active', li.title === title || (!!key && link.dataset.menuElement === key));
    });
  };
  window.setActiveInMenu = function () { window.setActiveMenuIcon(null); };
  // Pages that do not call it still get the menu marked after an in-app navigation.
  const push = history.pushState;
  history.pushState = function () { push.apply(history, arguments); setTimeout(window.setActiveInMenu, 0); };
  window.addEventListener('popstate', function () { setTimeout(window.setActiveInMenu, 0); });

  // Compare(oldName, newName, oldText, newText): a line diff (longest common subsequence) in #compare-content.
  window.Compare = function (oldName, newName, oldText, newText) {
    const a = (oldText || '').split(/\r?\n/), b = (newText || '').split(/\r?\n/);
    const n = a.length, m = b.length, L = [];
    for (let i = n; i >= 0; i--) {
      L[i] = new Int32Array(m + 1);
      for (let j = m - 1; i < n && j >= 0; j--)
        L[i][j] = a[i] === b[j] ? L[i + 1][j + 1] + 1 : Math.max(L[i + 1][j], L[i][j + 1]);
    }
    const rows = [];
    let i = 0, j = 0;
    while (i < n || j < m) {
      if (i < n && j < m && a[i] === b[j]) { rows.push([' ', a[i]]); i++; j++; }
      else if (i < n && (j >= m || L[i + 1][j] >= L[i][j + 1])) rows.push(['-', a[i++]]);
      else rows.push(['+', b[j++]]);
    }
    const box = document.getElementById('compare-content');
    if (!box) return;
    box.innerHTML = '';
    const h = document.createElement('h5');
    h.textContent = '--- ' + (oldName || '') + '   +++ ' + (newName || '');
    const pre = document.createElement('pre');
    pre.className = 'diff';
    rows.forEach(function (r) {
      const line = document.createElement('div');
      line.className = r[0] === '+' ? 'diff-add' : r[0] === '-' ? 'diff-del' : '';
      line.textContent = r[0] + ' ' + r[1];
      pre.appendChild(line);
    });
    box.append(h, pre);
  };

  // Bootstrap data attributes.
  function target(el) {
    const sel = el.getAttribute('data-bs-target') || el.getAttribute('href');
    try { return sel && sel.length > 1 && sel[0] === '#' ? document.querySelector(sel) : null; } catch (e) { return null; }
  }
  function closeDropdowns(except) {
    document.querySelectorAll('.dropdown-menu.show').forEach(function (m) { if (m !== except) m.classList.remove('show'); });
  }
  document.addEventListener('click', function (e) {
    const t = e.target.closest('[data-bs-toggle]');
    const kind = t && t.getAttribute('data-bs-toggle');
    if (t && t.tagName === 'A' && (kind === 'dropdown' || kind === 'collapse' || kind === 'pill' || kind === 'tab')) e.preventDefault();
    if (kind === 'dropdown') {
      const menu = (t.parentElement && t.parentElement.querySelector(':scope > .dropdown-menu')) || t.nextElementSibling;
      closeDropdowns(menu);
      if (menu) menu.classList.toggle('show');
      t.setAttribute('aria-expanded', menu && menu.classList.contains('show') ? 'true' : 'false');
      return;
    }
    closeDropdowns(null);
    if (kind === 'collapse') {
      const c = target(t);
      if (!c) return;
      const open = !c.classList.contains('show');
      const parent = c.getAttribute('data-bs-parent');
      if (open && parent) document.querySelectorAll(parent + ' .collapse.show').forEach(function (x) { x.classList.remove('show'); });
      c.classList.toggle('show', open);
      t.classList.toggle('collapsed', !open);
      t.setAttribute('aria-expanded', open ? 'true' : 'false');
    } else if (kind === 'pill' || kind === 'tab') {
      const nav = t.closest('.nav');
      if (nav) nav.querySelectorAll('[data-bs-toggle="' + kind + '"]').forEach(function (x) { x.classList.remove('active'); });
      t.classList.add('active');
      const pane = target(t);
      if (pane && pane.parentElement) {
        Array.from(pane.parentElement.children).forEach(function (x) { x.classList.remove('active', 'show'); });
        pane.classList.add('active', 'show');
      }
    }
  }, true);
})();
