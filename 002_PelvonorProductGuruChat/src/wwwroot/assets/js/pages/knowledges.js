// Imported by Knowledges. What the component calls (DownloadFile, CloseSideBar) is also called by
// components that do not import this module, so it is defined globally in /js/app.js; here it is
// only checked, so a missing function is reported when the knowledge panel opens.
['DownloadFile', 'CloseSideBar'].forEach(function (f) {
  if (typeof window[f] !== 'function') console.error('knowledges.js: ' + f + ' is missing (load /js/app.js)');
});
