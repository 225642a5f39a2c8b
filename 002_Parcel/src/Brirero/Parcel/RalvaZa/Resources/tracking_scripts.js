function toggleDetails(n) {
    var box = document.getElementById('pkgToggle' + n);
    var events = document.getElementById('trackingevents' + n);
    if (!box || !events) return;
    var body = events.getElementsByTagName('tbody')[0];
    if (body) body.className = box.checked ? '' : 'hide';
}
function setAll(checked) {
    var boxes = document.getElementsByClassName('expander');
    for (var i = 0; i < boxes.length; i++) {
        boxes[i].checked = checked;
        toggleDetails(boxes[i].id.replace('pkgToggle', ''));
    }
}
function expandAll() { setAll(true); }
function collapseAll() { setAll(false); }
function gotoPackageDetails(n) {
    var pkg = document.getElementById('package' + n);
    if (pkg) pkg.scrollIntoView();
}
function gotoTop() { window.scrollTo(0, 0); }
function closeDoc() { window.close(); }
window.onload = function () { setAll(true); };
