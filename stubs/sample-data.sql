-- Sample data for a first start and for the tests, and the queue table of the PS service stand-in.
-- Seller pages are served by stubs/webstub.py from stubs/sites/.
CREATE TABLE ps_service_queue (
  id serial PRIMARY KEY,
  product_id int NOT NULL,
  seller_id int NOT NULL DEFAULT 0,   -- 0: the whole product, at every eligible seller
  batch_id int,
  is_client boolean NOT NULL DEFAULT false
);

INSERT INTO automatch_revision VALUES (2);

INSERT INTO seller (seller_id, seller_name, search_url, is_eligible, is_regional) VALUES
  (1, 'Alpha Store', 'http://127.0.0.1:8765/sites/alpha/{0}.html', true, false),
  (2, 'Beta Store', 'http://127.0.0.1:8765/sites/beta/{0}.html', true, false),
  (3, 'Gamma Store', 'http://127.0.0.1:8765/sites/gamma/{0}.html', true, false),
  (4, 'Delta Store', 'http://127.0.0.1:8765/sites/delta/{0}.html', false, false),
  (5, 'Regional Grocer', 'http://127.0.0.1:8765/sites/grocer/{1}/{0}.html', true, true);

INSERT INTO seller_postal_code VALUES (5, '10001'), (5, '90001');

INSERT INTO product (product_id, product_name, upc, mpn) VALUES
  (100, 'Acme Widget Pro', '012345678905', 'AWP-100'),
  (101, 'Bolt Cutter 24', NULL, 'BC-24'),
  (200, 'Fresh Orange Juice', '036000291452', NULL);

INSERT INTO client VALUES (1, 'Acme Retail Partners'), (2, 'Bolt Outfitters');
INSERT INTO client_product VALUES (1, 200, 'T2', 'grocery'), (2, 100, 'T1', 'tools'), (2, 101, 'T1', 'tools');
INSERT INTO client_seller VALUES (1, 1), (1, 5), (2, 1), (2, 2);
INSERT INTO widget_configuration VALUES (10, 2, 'Main Widget'), (11, 2, 'Side Widget');
INSERT INTO widget_configuration_seller VALUES (10, 1), (10, 3), (11, 2);
INSERT INTO widget_configuration_tag VALUES (20, 10, 'tools'), (21, 10, 'clearance');
INSERT INTO widget_configuration_tag_seller VALUES (20, 1), (21, 2);

INSERT INTO emergency_match_queue (product_id, seller_id) VALUES (100, 1), (101, 1), (100, 4);
INSERT INTO amazon_recheck_queue (product_id, seller_id) VALUES (100, 2), (101, 1);
INSERT INTO ps_service_queue (product_id, seller_id, batch_id) VALUES (100, 0, 7), (101, 1, 8);
