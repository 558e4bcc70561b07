// Imported by ScrollContainer. Given the container element, limit it to the room left below its top
// and let its content scroll. Given anything else (the module path, used as a probe) answer true.
window.setScrollContainerMaxHeight = function (el) {
  if (!el || typeof el === 'string' || !el.getBoundingClientRect) return true;
  el.style.maxHeight = Math.max(window.innerHeight - el.getBoundingClientRect().top, 100) + 'px';
  return true;
};
