import { test } from 'node:test';
import assert from 'node:assert/strict';
import { initSplitter, startResize } from '../src/wwwroot/splitter.js';

const listeners = new Map();
globalThis.document = {
    addEventListener: (type, listener) => listeners.set(type, listener),
    removeEventListener: (type, listener) => listeners.get(type) === listener && listeners.delete(type),
};
const box = width => ({ getBoundingClientRect: () => ({ width }) });

test('a drag reports the first panel in percent, within its bounds, until release', () => {
    const calls = [];
    const container = { ...box(1000), children: [box(300), box(10)] };
    initSplitter(container, { invokeMethodAsync: (...args) => calls.push(args) }, true);
    const drag = (bounds, ...moves) => {
        startResize(container, 500, true, ...bounds);
        moves.forEach(clientX => listeners.get('pointermove')({ clientX }));
        listeners.get('pointerup')();
    };

    drag([null, null, null, null], 600);
    drag([null, '450px', null, null], 700);
    drag(['100px', null, null, '60%'], 100);
    assert.deepEqual(calls.map(c => c.join(' ')),
        ['UpdateSize 40', 'EndDrag', 'UpdateSize 45', 'EndDrag', 'UpdateSize 39', 'EndDrag']);
    assert.equal(listeners.size, 0);
});
