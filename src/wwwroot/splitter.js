// Drag-resizing for the Splitter component: Splitter.cs imports this module after its first render.
const splitters = new Map();

export function initSplitter(container, dotNetRef) {
    splitters.set(container, { dotNetRef, stop: null });
}

// A bound is a CSS length in px or in % of the container; null is no bound.
function toPx(bound, total) {
    if (bound == null) return null;
    const value = parseFloat(bound);
    return bound.trim().endsWith('%') ? value * total / 100 : value;
}

export function startResize(container, startPos, horizontal, min1, max1, min2, max2) {
    const splitter = splitters.get(container);
    const axis = horizontal ? 'width' : 'height';
    const total = container.getBoundingClientRect()[axis];
    const startSize = container.children[0].getBoundingClientRect()[axis];
    const room = total - container.children[1].getBoundingClientRect()[axis];
    const min = Math.max(toPx(min1, total) ?? 0, room - (toPx(max2, total) ?? room));
    const max = Math.min(toPx(max1, total) ?? room, room - (toPx(min2, total) ?? 0));

    const move = e => {
        const travel = (horizontal ? e.clientX : e.clientY) - startPos;
        const size = Math.min(Math.max(startSize + travel, min), max);
        splitter.dotNetRef.invokeMethodAsync('UpdateSize', size / total * 100);
    };
    const up = () => {
        splitter.stop();
        splitter.dotNetRef.invokeMethodAsync('EndDrag');
    };
    splitter.stop = () => {
        document.removeEventListener('pointermove', move);
        document.removeEventListener('pointerup', up);
        splitter.stop = null;
    };
    document.addEventListener('pointermove', move);
    document.addEventListener('pointerup', up);
}

export function disposeSplitter(container) {
    splitters.get(container)?.stop?.();
    splitters.delete(container);
}
